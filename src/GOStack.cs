/*
 * Init fills the pool with count hidden copies; Get hands out the first hidden one or grows the
 * pool by one, and Reset hides every copy so all are free again.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of copies of one prefab. An inactive copy is free; the caller shows the one Get returns.
/// </summary>
public class GOStack<T> where T : Component
{
    private readonly List<T> _items = new List<T>();
    private GameObject _prefab;
    private Transform _parent;

    public void Init(GameObject prefab, Transform parent, int count)
    {
        _prefab = prefab;
        _parent = parent;
        for (int i = 0; i < count; i++)
        {
            Add();
        }
    }

    public T Get()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            // Tests activeSelf, not activeInHierarchy, so an active copy under a hidden parent
            // still counts as taken.
            if (!_items[i].gameObject.activeSelf)
            {
                return _items[i];
            }
        }

        return Add();
    }

    public void Reset()
    {
        for (int i = 0; i < _items.Count; i++)
        {
            _items[i].gameObject.SetActive(false);
        }
    }

    private T Add()
    {
        GameObject copy = Object.Instantiate(_prefab);
        copy.transform.SetParent(_parent, false);
        copy.SetActive(false);
        T item = copy.GetComponent<T>();
        _items.Add(item);
        return item;
    }
}

/*
 * A component with no members, so on its object it does nothing.
 */
using UnityEngine;

public class StartPopupController : MonoBehaviour
{
}

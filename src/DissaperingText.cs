/*
 * A component with no members, so on an object it changes nothing.
 */
using UnityEngine;

public class DissaperingText : MonoBehaviour
{
}

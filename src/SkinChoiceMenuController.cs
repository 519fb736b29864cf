/*
 * Holds the array of skin objects offered by the skin menu.
 */
using UnityEngine;

public class SkinChoiceMenuController : MonoBehaviour
{
    public GameObject[] allOtherCharacter;
}

using UnityEngine;

// Compatibility wrapper for scenes that refer to DrawerInteractable.
public class DrawerInteractable : DrawerOpenInteractable
{
}

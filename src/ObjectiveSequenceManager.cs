using UnityEngine;

/// <summary>
/// The main objective chain: boxes onto the bed, then the cupboard can be shifted, then the main
/// door lets the player escape.
/// </summary>
public class ObjectiveSequenceManager : MonoBehaviour
{
    public static ObjectiveSequenceManager Instance;

    [Header("Bed")]
    [Tooltip("Boxes that must be on the bed before the cupboard can be shifted")]
    public int requiredBoxesOnBed = 1;

    [Header("Cupboard")]
    [Tooltip("Optional - the cupboard moved when it is shifted")]
    public Transform cupboard;
    [Tooltip("Optional - where the cupboard ends up")]
    public Transform cupboardTarget;

    private int boxesOnBed;
    private bool cupboardShifted;

    void Awake()
    {
        Instance = this;
    }

    public void RegisterBoxStoredOnBed()
    {
        boxesOnBed++;
    }

    public bool CanShiftCupboard()
    {
        return boxesOnBed >= requiredBoxesOnBed;
    }

    public bool TryShiftCupboard()
    {
        if (cupboardShifted || !CanShiftCupboard())
            return false;

        cupboardShifted = true;

        if (cupboard != null && cupboardTarget != null)
            cupboard.position = cupboardTarget.position;

        return true;
    }

    public bool CanEscapeFromMainDoor()
    {
        return cupboardShifted;
    }
}

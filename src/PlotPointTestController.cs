/*
 * Holds an Inspector-assigned SequenceController reference and defines no behaviour of its own.
 */
using UnityEngine;

public class PlotPointTestController : MonoBehaviour
{
    [SerializeField] SequenceController _plotPointDialog;
}

/*
 * Gives the LevelNode found under each serialized break-at object. The array is rebuilt in order
 * on every read of breakNodes.
 */
using Hatched;
using UnityEngine;

public class EggBreakProgression : MonoBehaviour
{
	[SerializeField] private GameObject[] _breakAtNodes = new GameObject[3];
	public LevelNode[] breakNodes
	{
		get
		{
			LevelNode[] nodes = new LevelNode[_breakAtNodes.Length];
			for (int i = 0; i < nodes.Length; i++)
			{
				nodes[i] = _breakAtNodes[i].GetComponentInChildren<LevelNode>();
			}
			
			return nodes;
		}
	}
}

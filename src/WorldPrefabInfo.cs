using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using UnityEngine;

/// This class has no real work on its own, it's simply a data pack for WorldController.  

public class WorldPrefabInfo : MonoBehaviour {
	/// <summary>
	/// Nodes are found by searching under this path, so all level nodes and decorations must be its
	/// children.
	/// </summary>
	[SerializeField] private WorldPath _path = null;								// Container for all the path decos + level nodes.

	[SerializeField] private Transform _bgLeftEdgeContainer = null;					// Transform used to position the background images at runtime, based off the current camera resolution.  Only x is modified.
	[SerializeField] private Transform _bgRightEdgeContainer = null;				// Same, but the right side.

	public WorldPath path { get { return _path; } }

	public Transform bgLeftEdgeContainer { get { return _bgLeftEdgeContainer; } }
	public Transform bgRightEdgeContainer { get { return _bgRightEdgeContainer; } }

	#region World Data
	// These are used to set up level nodes based on player state so we don't have to deal with weird level info data.
	// Also it's useful for finding world children without diving down a hierarchy every time.

	List<LevelNode> _levelNodes = null;
	public ReadOnlyCollection<LevelNode> levelNodes {
		get {
			if (_levelNodes == null) {
				var worldNodes = _path.GetComponentsInChildren<WorldPathChild>().ToList();

				// Sorts by path distance, so the node order matches the world's level order by
				// index; CompareTo keeps tiny differences from rounding to zero.
				worldNodes.Sort((x, y) => x.distance.CompareTo(y.distance));

				_levelNodes = new List<LevelNode>(
					worldNodes
						.Select(x => x.GetComponentInChildren<LevelNode>())
						.Where(x => x != null)
				);
			}

			return _levelNodes.AsReadOnly();
		}
	}

	EggLevelNode _eggLevelNode = null;
	public EggLevelNode eggLevelNode {
		get { return _eggLevelNode ?? (_eggLevelNode = _path.GetComponentInChildren<EggLevelNode>()); }
	}

	List<WorldPathDeco> _pathDecorations = null;
	public ReadOnlyCollection<WorldPathDeco> pathDecorations {
		get {
			if (_pathDecorations == null) {
				_pathDecorations = _path.GetComponentsInChildren<WorldPathDeco>().ToList();
			}

			return _pathDecorations.AsReadOnly();
		}
	}

	#endregion
}

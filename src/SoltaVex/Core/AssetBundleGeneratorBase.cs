/*
 * Declares an empty abstract ScriptableObject base for bundle generators and one empty
 * folder-based subclass.
 */
using System;
using UnityEngine;

namespace SoltaVex.Core
{
    [Serializable]
    public abstract class AssetBundleGeneratorBase : ScriptableObject { }

    [Serializable]
    public class FolderBundleGenerator : AssetBundleGeneratorBase { }
}

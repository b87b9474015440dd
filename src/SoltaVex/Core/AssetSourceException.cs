/*
 * An exception that records which AssetSourceBase raised it, alongside the usual message, inner
 * exception or serialized state.
 */
using System;
using System.Runtime.Serialization;

namespace SoltaVex.Core
{
    public class AssetSourceException : Exception
    {
        private AssetSourceBase _source;
        /// <summary>
        /// Read-only and set only by the constructors, so it keeps whatever thrower was passed,
        /// including null.
        /// </summary>
        public AssetSourceBase source
        {
            get { return _source; }
        }

        #region Constructors
        public AssetSourceException(AssetSourceBase thrower)
        {
            _source = thrower;
        }

        public AssetSourceException(AssetSourceBase thrower, string message)
            : base(message)
        {
            _source = thrower;
        }

        public AssetSourceException(AssetSourceBase thrower, string message, Exception inner)
            : base(message, inner)
        {
            _source = thrower;
        }

        /// <summary>
        /// The source comes from the thrower argument and is not read from the serialization info.
        /// </summary>
        public AssetSourceException(AssetSourceBase thrower, SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            _source = thrower;
        }
        #endregion
    }
}

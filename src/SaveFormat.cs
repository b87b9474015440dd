/// <summary>
/// An immutable pair of a compression type and a data version, describing how a save is encoded;
/// ToString joins the compression header string with the version formatted by ZeroPad(4).
/// </summary>
public class SaveFormat
{
  private CompressionType _compressionType = CompressionType.None;
  private int _dataVersion = -1;

  //
  // Constructors
  //

  public SaveFormat(CompressionType compression, int version)
  {
    _compressionType = compression;
    _dataVersion = version;
  }

	//
	// Properties
	//

  public CompressionType compressionType { get { return _compressionType; }    }
  public int             dataVersion     { get { return _dataVersion;     }    }

  //
  // Helpers
  //

  public override string ToString()
  {
    return _compressionType.ToHeaderString() + _dataVersion.ZeroPad(4);
  }
}

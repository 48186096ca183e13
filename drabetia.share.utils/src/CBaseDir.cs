using System.IO;

namespace drabetia.share.utils
{
  /// <summary>
  /// Holds an executable folder and a data folder; Init or the two-argument constructor creates
  /// missing folders, and Close lets a subclass release what it loaded.
  /// </summary>
  public class CBaseDir
  {
    // Private field to keep track of state
    private bool initialized;
    // Directory for the program's executable files for loading content at run time
    private string _baseDirExe;
    // Directory for the program's data files at run time
    private string _baseDirData;

    public CBaseDir() // Use Init(...) to start with backing directories.
    {
      initialized = false;
    }

    public CBaseDir(string baseDirExe, string baseDirData)  : base()
    {
      Init_Common(this,baseDirExe,baseDirData);
    }

    public void Init(string baseDirExe, string baseDirData)
    {
      if (initialized)
      {
        Close(); // Clear out previous items
      }
      Init_Common(this, baseDirExe, baseDirData);
    }

    /// <summary>
    /// Static so both the constructor and Init share one path; initialized is set only after Reload
    /// succeeds, so a throwing Reload leaves the object uninitialized.
    /// </summary>
    protected static void Init_Common(CBaseDir _this,string baseDirExe, string baseDirData)
    {
      _this._baseDirExe = baseDirExe;
      _this._baseDirData = baseDirData;
      // Create base directories if needed and throw exception if fails
      _this.Reload();  // Fails if base directories are invalid
      _this.initialized = true;
    }

    // Closes current directory info
    public void Close()
    {
      closeForReload();
      initialized = false;
    }
    protected virtual void closeForReload()
    {
    }

    public bool Initialized { get { return this.initialized; } }

    /// <summary>
    /// Subclasses reloading content should call this base so closeForReload runs and both folders
    /// exist before loading.
    /// </summary>
    public virtual void Reload()
    {
      closeForReload();
      VerifyPathExist(baseDirExe);
      VerifyPathExist(baseDirData);
    }

    public string baseDirExe
    {
      get { return _baseDirExe; }
    }

    public string baseDirData
    {
      get { return _baseDirData; }
    }

    /// <summary>
    /// Null or empty paths are ignored; a bare root such as a drive letter is never created, since
    /// it cannot be made as a directory.
    /// </summary>
    public static void VerifyPathExist(string path)
    {
      // Check if path is provided
      if (!string.IsNullOrEmpty(path) && !Directory.Exists(path))
      {
        // Some system may list drives that do not have an appropriate directory
        if (string.Compare(Path.GetPathRoot(path), path, true) != 0)
          Directory.CreateDirectory(path);
      }
    }

    /// <summary>
    /// Empty or null parts are skipped, and the first non-empty part replaces an empty base, so
    /// BuildPath(null, "", "a", "b") gives "a\b" on Windows; any Combine error is swallowed and the
    /// path built so far returns.
    /// </summary>
    public static string BuildPath(string basePath, params string[] relPaths)
    {
      string _basePath = basePath ?? "";
      try
      {
        foreach (string relPath in relPaths)
        {
          if (!string.IsNullOrEmpty(relPath))
          {
            if (string.IsNullOrEmpty(_basePath))
            {
              _basePath = relPath;
            }
            else
            {
              _basePath = Path.Combine(_basePath, relPath);
            }
          }
        }
      }
      catch { }
      return _basePath;
    }

    public string BuildPathExe(string relPath)
    {
      return BuildPath(baseDirExe,relPath);
    }

    public string BuildPathData(string relPath)
    {
      return BuildPath(baseDirData, relPath);
    }

  }
}

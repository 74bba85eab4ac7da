/// <summary>
/// Holds a file's path, name and NLLocation, all set once by the constructor; the setters are
/// private, so outside code can only read them.
/// </summary>
internal class FileReference
{
    private string path;
    private string name;
    private Brimeto.Notelib.NLLocation location;

    public string Path
    {
        get
        {
            return this.path;
        }
        private set
        {
            this.path = value;
        }
    }

    public string Name
    {
        get
        {
            return this.name;
        }
        private set
        {
            this.name = value;
        }
    }

    public Brimeto.Notelib.NLLocation Location
    {
        get
        {
            return this.location;
        }
        private set
        {
            this.location = value;
        }
    }

    /// <summary>
    /// Stores the three values as given through the private setters, with no null or format check.
    /// </summary>
    public FileReference(string iPath, string iName, Brimeto.Notelib.NLLocation iLocation)
    {
        this.Path = iPath;
        this.Name = iName;
        this.Location = iLocation;
    }
}

/// <summary>
/// Adds no members; the constructor forwards path, name and location to FileReference.
/// </summary>
internal class ProjectFileReference : FileReference
{
    public ProjectFileReference(string iPath, string iName, Brimeto.Notelib.NLLocation iLocation) : base(iPath, iName, iLocation)
    {
    }
}

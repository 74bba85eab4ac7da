/// <summary>
/// Pairs two DetailedSetupPoint values, First and Second, with public getters and setters; the
/// empty constructor leaves both at their default until a caller assigns them.
/// </summary>
internal class RangePair
{
    private DetailedSetupPoint first;
    private DetailedSetupPoint second;

    public DetailedSetupPoint First
    {
        get
        {
            return this.first;
        }
        set
        {
            this.first = value;
        }
    }

    public DetailedSetupPoint Second
    {
        get
        {
            return this.second;
        }
        set
        {
            this.second = value;
        }
    }

    public RangePair()
    {
    }
}

/*
 * Holds three callback signatures for locations and setup points, and the direction in which a
 * shot is taken.
 */
using Brimeto.SCS900.Framework.Data;
using Brimeto.Notelib;

#region Delegates
internal delegate void LocationCallback(NLLocation loc);
internal delegate void SetupPointCallback(SetupPoint mmrSetup);
internal delegate void ColoredLocationCallback(SetupPoint mmrSetup, NLLocation loc, System.Drawing.Color clrCol);

internal enum ShotDirection
{
    Forward = 0,
    Backward = 1,
    Vertical = 2,
    Slope = 3,
    None = 4,
}
#endregion

using Brimeto.SCS900.Framework.Data;
using Brimeto.SCS900.Framework.Logging;
using Brimeto.SCS900.Framework.Provider.ProviderBase;
using Brimeto.SCS900.Framework.Providers;
using Brimeto.Notelib;
using Brimeto.SCS900.Framework.Resource;

#region Delegates
internal delegate void LocationCallback(NLLocation loc);
internal delegate void SetupPointCallback(SetupPoint mmrSetup);
internal delegate void ColoredLocationCallback(SetupPoint mmrSetup, NLLocation loc, System.Drawing.Color clrCol);

internal enum ShotDirection
{
    Forward = 0,
    Backward = 1,
}
#endregion

// Stand-in for the configuration data client's tracing: writes one line through
// System.Diagnostics.Trace when the switch's level lets it through.
using System;
using System.Diagnostics;

namespace SWConfigDataSharedLib.Tracing
{
  public class STraceInfo
  {
    private readonly TraceSwitch traceSwitch;
    private readonly Type type;

    public STraceInfo(TraceSwitch traceSwitch, Type type, bool flag)
    {
      this.traceSwitch = traceSwitch;
      this.type = type;
    }

    public void TraceInfo(string method, string format, params object[] args)
    {
      Write(TraceLevel.Info, method, format, args);
    }

    public void TraceVerbose(string method, string format, params object[] args)
    {
      Write(TraceLevel.Verbose, method, format, args);
    }

    public void TraceException(Exception exception, bool flag)
    {
      Write(TraceLevel.Error, exception.TargetSite?.Name, "{0}", new object[] { exception });
    }

    private void Write(TraceLevel level, string method, string format, object[] args)
    {
      // Formats only the lines that the switch lets through.
      if (traceSwitch.Level >= level)
        Trace.WriteLine(type.Name + " " + level + ": " + method + ": " + string.Format(format, args));
    }
  }
}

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
      Write(TraceLevel.Info, method + ": " + string.Format(format, args));
    }

    public void TraceVerbose(string method, string format, params object[] args)
    {
      Write(TraceLevel.Verbose, method + ": " + string.Format(format, args));
    }

    public void TraceException(Exception exception, bool flag)
    {
      Write(TraceLevel.Error, exception.ToString());
    }

    private void Write(TraceLevel level, string message)
    {
      if (traceSwitch.Level >= level)
        Trace.WriteLine(type.Name + " " + level + ": " + message);
    }
  }
}

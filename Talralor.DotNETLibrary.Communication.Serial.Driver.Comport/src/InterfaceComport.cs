/*
 * Lists the machine's serial ports as InterfaceComport entries, each pairing a port name with an
 * optional description. GetList takes the names from SerialPort, orders them numerically with
 * PortNameComparer, then matches each name against Plug and Play device captions read through WMI
 * and strips the port token to leave the description. If the WMI query fails, a warning goes to
 * the shared, lazily created logger and the ports are listed without descriptions.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Management;

using Talralor.DotNETLibrary.Log;

namespace Talralor.DotNETLibrary.Communication.Serial.Driver.Comport {
  public class InterfaceComport : IInterface {
    private static readonly object _objLock = new object();
    private static ILog _log;
    private readonly string _identifier;
    private readonly string _description;
    private readonly string _port;

    public string Identifier { get { return _identifier; } }
    public string Description { get { return _description; } }
    public string Port { get { return _port; } }

    public static ILog Log {
      get {
        lock (_objLock) {
          // The logger is created on first use, and the lock keeps concurrent first calls from
          // creating it twice.
          if (_log == null) {
            _log = LogManager.GetLogger("Talralor.DotNETLibrary.Communication.Serial.Driver.Comport.InterfaceComport");
          }
          return _log;
        }
      }
    }


    public InterfaceComport(string port, string description = null) {
      _port = port;
      _identifier = port;
      _description = description;
    }

    public override string ToString() {
      // Gives "COM3" alone, or "COM3 - USB Serial Device" when a description was found.
      if (string.IsNullOrEmpty(Description)) {
        return this.Port;
      } else {
        return this.Port + " - " + this.Description;
      }
    }

    public static IEnumerable<InterfaceComport> GetList() {
      List<InterfaceComport> interfaces = new List<InterfaceComport>();
      string[] ports = SerialPort.GetPortNames();
      // Numeric order puts COM2 before COM10, which plain string sorting would reverse.
      Array.Sort(ports, new PortNameComparer());

      List<string> comportList = null;
      try {
        using (var search = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%'")) {
          comportList = search.Get().Cast<ManagementBaseObject>().ToList().Select(e => e["Caption"].ToString()).ToList();
        }
      } catch (Exception) {
        // ignore
        Log.Warn("Unable to read comport info");
      }
      foreach (string comport in ports) {
        if (!string.IsNullOrEmpty(comport)) {
          string comDescription = null;
          if (comportList != null) {
            // The closing parenthesis keeps COM1 from matching a caption that holds (COM10), and
            // the first matching caption is used.
            comDescription = comportList.FirstOrDefault(xx => xx != null && xx.Contains("(" + comport + ")"));
          }
          if (comDescription != null) {
            try {
              // For example, "USB Serial Device (COM3)" becomes "USB Serial Device".
              comDescription = comDescription.Replace("(" + comport + ")", "").Trim();
            } catch (Exception) {
              comDescription = null;
            }
          }
          interfaces.Add(new InterfaceComport(comport, comDescription));
        }
      }
      return interfaces;
    }

    //
    // Sorting Comparer
    //
    public sealed class  PortNameComparer : System.Collections.IComparer {

      int System.Collections.IComparer.Compare(object a, object b) {
        int ai = GetNumber(a);
        int bi = GetNumber(b);
        if (ai < bi) {
          return -1;
        } else if (ai > bi) {
          return 1;
        } else {
          return 0;
        }
      }

      /// <summary>
      /// Null, names without the COM prefix and unparsable suffixes all get int.MaxValue, so they
      /// compare equal to each other and sort after numbered ports.
      /// </summary>
      private int GetNumber(object a) {
        string aStr = a as string;
        if (aStr == null) {
          return int.MaxValue;  // put empty ones to the end
        }
        try {
          if (aStr.StartsWith("COM")) {
            return int.Parse(aStr.Remove(0, 3));
          } else {
            return int.MaxValue; // Predefined ports to the end
          }
        } catch (Exception) {
          return int.MaxValue;
        }
      }
    }
  }
}

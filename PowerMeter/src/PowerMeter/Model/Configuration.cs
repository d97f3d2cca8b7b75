/*
 * Empty settings type that Service loads from and saves to JSON.
 */
using Newtonsoft.Json;

using Applications.Shared;

namespace PowerMeter.Model
{
    public class Configuration
    {
    }
}

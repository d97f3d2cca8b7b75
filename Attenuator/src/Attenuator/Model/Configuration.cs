/*
 * An empty settings type that Service loads from and saves to settings.json.
 */
namespace Attenuator.Model {

	public class Configuration {
	}
}

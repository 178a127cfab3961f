// Stand-in for the integration library's licence plugin contracts (IntegrationLib, outside library, not
// available): the settings of a licence manager plugin and a licence key, as the client passes them on.
// Nothing here checks or accepts a key.
namespace IntegrationLib
{
    public interface IPluginSettings
    {
    }

    public interface IApplicationLicenseKey
    {
    }
}

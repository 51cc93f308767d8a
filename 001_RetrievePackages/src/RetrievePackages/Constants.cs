/*
 * Fallback values used when options are omitted: the update channel, the IIS site name, port and
 * IP binding, and the install folder, a company directory under the 32-bit Program Files folder.
 */
using System;

namespace RetrievePackages
{
  public class Constants
  {
    public static string DefaultChannel => "Stable";
    public static string SVUpgradeCode => "{BC22537D-6847-459D-B195-2F06D67DD3A9}";
    public static string TransporterUpgradeCode => "{5F637B5E-CEF8-41B4-B6B1-3A2E26AB33FE}";
    public static string DefaultSiteName => "Default Web Site";
    public static string DefaultAssignedPort => "443";
    public static string DefaultIPAddress => "*";
    public static string DefaultCompanyFolder => Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86) + "\\Contoso Lighting";
  }
}

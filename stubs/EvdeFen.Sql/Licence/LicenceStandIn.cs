// Stand-in for the maker's licence code, which is not part of this repository. It always refuses:
// it answers that no licence is installed, holds no key and reads none, and nothing passes it.
// LicenseUtil keeps only the machine-name helpers that callers use outside any licence check.
using System;
using System.Security.Cryptography;
using System.Text;

namespace SapHana.Metadata {
  /// <summary>A licence as the maker's code describes it; this stand-in never produces one.</summary>
  internal sealed class LicenseInfo {
    private LicenseInfo() {
    }
  }

  internal static class LicenseManager {
    public const string NoLicence = "No licence is installed.";

    /// <summary>Describes the installed licence: always none.</summary>
    public static string B() {
      return NoLicence;
    }

    /// <summary>The serial number of the installed licence: always none.</summary>
    public static string m(string product, string key, string node) {
      return null;
    }

    /// <summary>The installed licence: always none.</summary>
    public static LicenseInfo e() {
      return null;
    }
  }

  internal static class LicenseUtil {
    public static string GetMachineName() {
      return Environment.MachineName;
    }

    /// <summary>Hex SHA-256 of the text, upper case.</summary>
    public static string HashKey(string text) {
      return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(text ?? "")));
    }

    /// <summary>The node id of this machine: the hash of its name.</summary>
    public static string GetMachineId() {
      return HashKey(GetMachineName());
    }
  }
}

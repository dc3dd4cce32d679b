/*
 * Holds static, process-wide facts about the provider: its supported SQL features and comparison
 * operators, the setting names treated as passwords or certificates, and descriptive values looked
 * up by name. Most getters return arrays or strings kept in static fields. The keyword list and
 * operator array are built on first request and then reused. GetConnector hands off to
 * ConnectorRegistry, while GetLicense and parts of GetSettingValue call license helpers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography.X509Certificates;

namespace SapHana.Metadata {
	internal sealed class ProviderSettings {
		public static string GetKeywords()
		{
			// The lock makes the first-call setup of keywords happen once even when threads race.
			// Every later call returns the same string, which ends with a trailing comma.
			lock (syncRoot)
			{
				if (keywords == null)
				{
					keywords = "assignedid,joins,aggs,count,distinct,countdistinct,orderby,offset,limit,like,groupby,having,groupbycollate,groupbynorelation,subqueries,union,unionall,select,insert,update,delete,merge,bulkinsert,bulkupdate,bulkdelete,create,alter,drop,";
				}
				return keywords;
			}
		}

		public static string[] GetComparisonOperators()
		{
			// Unlike GetKeywords, this takes no lock, so racing first calls may each build and
			// store an array. Each such array holds the same 17 operators, and callers receive the
			// stored instance itself.
			if (comparisonOperators == null)
			{
				comparisonOperators = new List<string> { "=", ">", "<", ">=", "<=", "<>", "!=", "LIKE", "NOT LIKE", "IN", "NOT IN", "IS NULL", "IS NOT NULL", "ANY", "ALL", "EXISTS", "NOT EXISTS" }.ToArray();
			}
			return comparisonOperators;
		}

		public static Connector GetConnector(string name)
		{
			return ConnectorRegistry.CreateConnector(name);
		}

		/// <summary>
		/// Returns the static array itself rather than a copy, so a caller that writes into it
		/// changes what every later call sees. The same holds for the password, reserved and
		/// ignored name getters.
		/// </summary>
		public static string[] GetCertificateSettingNames()
		{
			return certificateSettingNames;
		}

		public static string[] GetPasswordSettingNames()
		{
			return passwordSettingNames;
		}

		public static string[] GetAllSecretSettingNames()
		{
			// Builds a fresh 14-entry array on each call. The seven certificate names fill slots 0
			// to 6, then the seven password names fill slots 7 to 13.
			string[] array = new string[certificateSettingNames.Length + passwordSettingNames.Length];
			System.Array.Copy(certificateSettingNames, 0, array, 0, certificateSettingNames.Length);
			System.Array.Copy(passwordSettingNames, 0, array, certificateSettingNames.Length, passwordSettingNames.Length);
			return array;
		}

		public static string[] GetReservedSettingNames()
		{
			return reservedSettingNames;
		}

		public static string[] GetIgnoredSettingNames()
		{
			return ignoredSettingNames;
		}

		public static void EnableFipsMode()
		{
			new ConfigurationLoader().B("UseFIPSCompliantAPI=true");
		}

		public static string GetSettingValue(string name)
		{
			// Checks run in order, and the first one whose StringUtil.SD test holds returns. A
			// name that matches none of them falls through to null.
			if (StringUtil.SD("Product", name))
			{
				return ProductName;
			}
			if (StringUtil.SD("Edition", name))
			{
				return EditionName;
			}
			if (StringUtil.SD("Version", name))
			{
				// This literal repeats VersionNumber, so changing one does not change the other.
				return "24.0.8963.0";
			}
			if (StringUtil.SD("Datasource", name))
			{
				return DatasourceName;
			}
			if (StringUtil.SD("NodeId", name))
			{
				return LicenseUtil.GetMachineId();
			}
			if (StringUtil.SD("HelpURL", name))
			{
				return "https://docs.provider.example/help/SNK/ado/default.htm";
			}
			if (StringUtil.SD("SKU", name))
			{
				return "SNK";
			}
			if (StringUtil.SD("Lang", name))
			{
				return "en";
			}
			if (StringUtil.SD("License", name))
			{
				return LicenseManager.B();
			}
			if (StringUtil.SD("Location", name))
			{
				return Assembly.GetExecutingAssembly().Location;
			}
            if (StringUtil.SD("Environment", name))
            {
                return Environment.Version.ToString();
            }
            if (StringUtil.SD("DataSyncVersion", name))
            {
                return "Standard";
            }
            if (StringUtil.SD("DataSyncCategory", name))
            {
                return "Source,Destination";
            }
            if (StringUtil.SD("AppCfg", name))
            {
                return "CHECK_COLUMN_SUPPORTED";
            }
            if (StringUtil.SD("DefaultLocation", name))
			{
				return GetDefaultLocation();
			}
			if (StringUtil.SD("RealDB", name))
			{
				return "true";
			}
			if (StringUtil.SD("MarketingCategory", name))
            {
                return "database,relational";
            }
			if (StringUtil.SD("WhiteLabel", name))
			{
				return "false";
			}
			if (StringUtil.SD("SNO", name))
			{
				// Any exception from the license call becomes null, the same result an
				// unrecognized name gets.
				try
				{
					return LicenseManager.m(null, null, null);
				}
				catch (Exception)
				{
					return null;
				}
			}
			return null;
		}

		public static LicenseInfo GetLicense()
		{
			return LicenseManager.e();
		}

		private static string GetDefaultLocation()
		{
			// The path keeps its %APPDATA% token unexpanded.
			return "%APPDATA%\\CData\\SAPHANA Data Provider\\Schema";
		}

		public static string BuildNumber = 8963.ToString();

		public static string DatasourceName = "SAP HANA";

		public static string ProductCode = "SNRKA";

		public static string ProviderInvariantName = "System.Data.CData.SAPHANA";

		public static string EditionName = "ADO.NET Provider .NET Standard 2.0";

		public static string VersionNumber = "24.0.8963.0";

		public static string ProductName = "CData ADO.NET Provider for SAP HANA 2024 (.NET Standard)";

		/// <summary>
		/// Each suffix is an underscore plus one of the catalog keys "ado", "synch" and "datahubh"
		/// that ConnectorRegistry uses.
		/// </summary>
		public static string[] InternalTableSuffixes = new string[] { "_ado", "_synch", "_datahubh" };

		private static string[] passwordSettingNames = new string[] { "FirewallPassword", "OdaPassword", "Password", "PWD", "SSHClientCertPassword", "SSHPassword", "SSLClientCertPassword" };

		private static string[] certificateSettingNames = new string[] { "OAuthEncryptKey", "OEMKey", "PLI", "SSHClientCert", "SSLCert", "SSLClientCert", "SSLServerCert" };

		private static string[] reservedSettingNames = new string[0];

		private static string[] ignoredSettingNames = new string[0];

		private static string[] comparisonOperators;

		private static string keywords;

		private static object syncRoot = new object();

		public static bool isEnabled = true;
	}
}

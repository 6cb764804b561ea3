/*
 * Holds one export's license, user and GPS data, and Key joins LicenseId and Username with an
 * underscore, for example "L1_bob".
 */
using GARRILIX.HDDVR.Shared;
using System.Collections.Generic;

namespace DordeDor
{
	public class DVRExportInfo
	{
		public string LicenseId { get; set; }
		public string Username { get; set; }
		public string Useralias { get; set; }
		public string Key { get { return string.Format("{0}_{1}", LicenseId, Username); } }
		public List<GPRMCInfo> GPSCoords { get; set; }
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace X2XML
{
	/// <summary>
	/// Converts one dataset to an mzXML file named after it: trailing backslashes are trimmed and
	/// ".mzXML" is appended, as the form's results file path shows. The form sets the properties,
	/// runs ProcessDataset on its worker thread and polls PercentDone from its timer.
	/// </summary>
	public class cls_X2XML
	{
		private string mstr_file_name = "";
		private FileType menm_file_type = FileType.UNDEFINED;
		private bool mbln_consider_mz_range = false;
		private double mdbl_min_mz = 0;
		private double mdbl_max_mz = 0;
		private bool mbln_consider_scan_range = false;
		private int mint_min_scan = 0;
		private int mint_max_scan = 0;
		private int mint_percent_done = 0;

		public string FileName
		{
			get { return mstr_file_name; }
			set { mstr_file_name = value; }
		}
		public FileType FileType
		{
			get { return menm_file_type; }
			set { menm_file_type = value; }
		}
		public bool ConsiderMzRange
		{
			get { return mbln_consider_mz_range; }
			set { mbln_consider_mz_range = value; }
		}
		public double MinMz
		{
			get { return mdbl_min_mz; }
			set { mdbl_min_mz = value; }
		}
		public double MaxMz
		{
			get { return mdbl_max_mz; }
			set { mdbl_max_mz = value; }
		}
		public bool ConsiderScanRange
		{
			get { return mbln_consider_scan_range; }
			set { mbln_consider_scan_range = value; }
		}
		public int MinScan
		{
			get { return mint_min_scan; }
			set { mint_min_scan = value; }
		}
		public int MaxScan
		{
			get { return mint_max_scan; }
			set { mint_max_scan = value; }
		}
		/// <summary>
		/// Share of the scans written so far, 0 to 100.
		/// </summary>
		public int PercentDone
		{
			get { return mint_percent_done; }
		}

		/// <summary>
		/// Sets the progress back; the settings are kept.
		/// </summary>
		public void Reset()
		{
			mint_percent_done = 0;
		}

		/// <summary>
		/// Reads the dataset and writes the scans in the scan range, each with the peaks in the
		/// m/z range, as mzXML: m/z and intensity as 32-bit big-endian floats in base64.
		/// </summary>
		public void ProcessDataset()
		{
			mint_percent_done = 0;
			if (menm_file_type == FileType.UNDEFINED)
				throw new Exception("Dataset type not defined; please choose one from the list");
			if (!File.Exists(mstr_file_name) && !Directory.Exists(mstr_file_name))
				throw new FileNotFoundException("Dataset not found: " + mstr_file_name);

			SortedList<int, List<double[]>> objScans = cls_RawData.ReadScans(mstr_file_name);
			List<int> lstScans = new List<int>();
			foreach (int intScan in objScans.Keys)
			{
				if (!mbln_consider_scan_range || (intScan >= mint_min_scan && intScan <= mint_max_scan))
					lstScans.Add(intScan);
			}

			// Disposed in a finally, so an abort of the worker thread does not leave the file open.
			using (XmlTextWriter objWriter = new XmlTextWriter(mstr_file_name.TrimEnd("\\".ToCharArray()) + ".mzXML", System.Text.Encoding.UTF8))
			{
				objWriter.Formatting = Formatting.Indented;
				objWriter.WriteStartDocument();
				objWriter.WriteStartElement("mzXML", "http://sashimi.sourceforge.net/schema_revision/mzXML_2.1");
				objWriter.WriteStartElement("msRun");
				objWriter.WriteAttributeString("scanCount", lstScans.Count.ToString());
				objWriter.WriteStartElement("parentFile");
				objWriter.WriteAttributeString("fileName", mstr_file_name);
				objWriter.WriteAttributeString("fileType", "RAWData");
				objWriter.WriteEndElement();
				for (int intScanIndex = 0; intScanIndex < lstScans.Count; intScanIndex++)
				{
					MemoryStream objPeaks = new MemoryStream();
					int intPeaksCount = 0;
					foreach (double[] arrPeak in objScans[lstScans[intScanIndex]])
					{
						if (mbln_consider_mz_range && (arrPeak[0] < mdbl_min_mz || arrPeak[0] > mdbl_max_mz))
							continue;
						foreach (double dblValue in arrPeak)
						{
							byte[] arrBytes = BitConverter.GetBytes((float)dblValue);
							if (BitConverter.IsLittleEndian)
								Array.Reverse(arrBytes);
							objPeaks.Write(arrBytes, 0, 4);
						}
						intPeaksCount++;
					}
					objWriter.WriteStartElement("scan");
					objWriter.WriteAttributeString("num", lstScans[intScanIndex].ToString());
					objWriter.WriteAttributeString("msLevel", "1");
					objWriter.WriteAttributeString("peaksCount", intPeaksCount.ToString());
					objWriter.WriteStartElement("peaks");
					objWriter.WriteAttributeString("precision", "32");
					objWriter.WriteAttributeString("byteOrder", "network");
					objWriter.WriteAttributeString("pairOrder", "m/z-int");
					objWriter.WriteString(Convert.ToBase64String(objPeaks.ToArray()));
					objWriter.WriteEndElement();
					objWriter.WriteEndElement();
					mint_percent_done = (intScanIndex + 1) * 100 / lstScans.Count;
				}
				objWriter.WriteEndDocument();
			}
			mint_percent_done = 100;
		}
	}
}

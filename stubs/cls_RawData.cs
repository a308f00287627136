// Stand-in for the instrument vendors' raw-file readers (Xcalibur RAW, Agilent wiff, Micromass
// _FUNC*.DAT, Bruker acqu/ser and ascii, SunExtrel, S-files, IMS .IMF), which can't be had here.
// Whatever the type, it reads a dataset as plain text; no vendor decoding, FFT or calibration.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace X2XML
{
	/// <summary>
	/// Reads a dataset written as plain text, one peak a line: scan number, m/z and intensity,
	/// separated by blanks, tabs or commas. Blank lines are skipped. A folder is read from every
	/// file beneath it, subfolders included, in name order, leaving out the .zip archives.
	/// </summary>
	public class cls_RawData
	{
		/// <summary>
		/// Returns the scans of the dataset in scan order; each scan holds its peaks as
		/// {m/z, intensity} pairs in the order they were read.
		/// </summary>
		public static SortedList<int, List<double[]>> ReadScans(string strPath)
		{
			SortedList<int, List<double[]>> objScans = new SortedList<int, List<double[]>>();
			string[] arrFiles = new string[] { strPath };
			if (Directory.Exists(strPath))
			{
				arrFiles = Directory.GetFiles(strPath, "*", SearchOption.AllDirectories);
				Array.Sort(arrFiles, StringComparer.Ordinal);
			}
			foreach (string strFile in arrFiles)
			{
				if (Path.GetExtension(strFile).ToUpper() == ".ZIP")
					continue;
				foreach (string strLine in File.ReadAllLines(strFile))
				{
					string[] arrFields = strLine.Split(new char[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
					if (arrFields.Length == 0)
						continue;
					int intScan = int.Parse(arrFields[0], CultureInfo.InvariantCulture);
					if (!objScans.ContainsKey(intScan))
						objScans[intScan] = new List<double[]>();
					objScans[intScan].Add(new double[] { double.Parse(arrFields[1], CultureInfo.InvariantCulture),
						double.Parse(arrFields[2], CultureInfo.InvariantCulture) });
				}
			}
			return objScans;
		}
	}
}

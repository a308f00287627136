/*
 * Drives the converter window end to end and checks the mzXML it writes, plus two rules of the
 * converter class used directly. Each test gets its own temporary folder, shows the form, fills in
 * the path and dataset type, clicks a button and pumps messages until the status bar reaches a
 * final text. ReadMzXML then decodes the written peaks back into floats for comparison. A
 * background watcher closes and counts any extra windows, so error paths can be checked without
 * blocking. Tests run one at a time because they share the window machinery.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;
using X2XML;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace X2XML.Tests
{
	/// <summary>
	/// Conversions through the real window, shown under Xvfb, and the converter's rules.
	/// </summary>
	public class X2XMLTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so every test gets a fresh, unique folder.
		/// </summary>
		private string mstr_folder = Path.Combine(Path.GetTempPath(), "x2xml_" + Guid.NewGuid().ToString("N"));
		private mFrmX2XML mobj_form;
		/// <summary>
		/// Written by the watcher thread and read by the test only after ClickAndWait and the
		/// sleeps have let that thread run.
		/// </summary>
		private int mint_boxes_closed = 0;

		public X2XMLTests()
		{
			Directory.CreateDirectory(mstr_folder);
		}

		public void Dispose()
		{
			if (mobj_form != null)
				mobj_form.Dispose();
			// The recursive delete also removes the .mzXML outputs, since every dataset and its
			// output are placed inside this folder.
			Directory.Delete(mstr_folder, true);
		}

		private T Find<T>(string strName) where T : Control
		{
			// Searches nested controls too; a missing name throws on the [0] index instead of
			// returning null.
			return (T)mobj_form.Controls.Find(strName, true)[0];
		}

		private mFrmX2XML ShowForm(string strPath, int intTypeIndex)
		{
			mobj_form = new mFrmX2XML();
			mobj_form.Show();
			Find<TextBox>("mtxtSfolderPath").Text = strPath;
			Find<ComboBox>("mcmbDataSetType").SelectedIndex = intTypeIndex;
			return mobj_form;
		}

		/// <summary>
		/// Clicks the button and pumps events until the status bar shows the text.
		/// </summary>
		private void ClickAndWait(string strButton, string strStatus)
		{
			Find<Button>(strButton).PerformClick();
			Stopwatch objWatch = Stopwatch.StartNew();
			StatusBar objStatus = Find<StatusBar>("mbar_Status");
			// The test holds the window's thread, so pumping messages is what lets the form's
			// timer and handlers change the status bar; after 60 seconds the assert reports
			// whatever text was last shown.
			while (objStatus.Text != strStatus && objWatch.Elapsed.TotalSeconds < 60)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.Equal(strStatus, objStatus.Text);
		}

		/// <summary>
		/// Closes, from a thread of its own, each message box that a worker thread shows, and
		/// counts it, so that no test waits on one.
		/// </summary>
		private void CloseMessageBoxes()
		{
			Thread objThread = new Thread(delegate()
			{
				// Runs until the form is disposed in Dispose; as a background thread it cannot
				// keep the test process alive.
				while (!mobj_form.IsDisposed)
				{
					Thread.Sleep(50);
					try
					{
						foreach (Form objBox in Application.OpenForms)
						{
							// Skips the main window and any form whose handle does not exist yet,
							// because Invoke needs a handle.
							if (objBox != mobj_form && objBox.IsHandleCreated)
							{
								objBox.Invoke(new MethodInvoker(objBox.Close));
								mint_boxes_closed++;
							}
						}
					}
					catch (InvalidOperationException)
					{
						// The list of forms changed while it was read; read it again.
					}
				}
			});
			objThread.IsBackground = true;
			objThread.Start();
		}

		/// <summary>
		/// Decodes each scan's base64 peaks: scan number to m/z and intensity pairs.
		/// </summary>
		private static Dictionary<int, List<float>> ReadMzXML(string strFile)
		{
			XmlDocument objDocument = new XmlDocument();
			objDocument.Load(strFile);
			XmlNamespaceManager objNamespaces = new XmlNamespaceManager(objDocument.NameTable);
			objNamespaces.AddNamespace("mz", "http://sashimi.sourceforge.net/schema_revision/mzXML_2.1");
			Dictionary<int, List<float>> objScans = new Dictionary<int, List<float>>();
			foreach (XmlElement objScan in objDocument.SelectNodes("/mz:mzXML/mz:msRun/mz:scan", objNamespaces))
			{
				byte[] arrBytes = Convert.FromBase64String(objScan.SelectSingleNode("mz:peaks", objNamespaces).InnerText);
				List<float> lstValues = new List<float>();
				for (int intIndex = 0; intIndex < arrBytes.Length; intIndex += 4)
				{
					// Undoes the converter's big-endian byte order in place, which gives the right
					// floats on a little-endian host.
					Array.Reverse(arrBytes, intIndex, 4);
					lstValues.Add(BitConverter.ToSingle(arrBytes, intIndex));
				}
				// Each peak is two floats, so for example four floats must match a peaksCount of
				// 2.
				Assert.Equal(lstValues.Count / 2, int.Parse(objScan.GetAttribute("peaksCount")));
				objScans[int.Parse(objScan.GetAttribute("num"))] = lstValues;
			}
			return objScans;
		}

		[Fact]
		public void StartShowsIconAndResultsPathFollowsTypedPath()
		{
			// Checked before the form is made: without it, the constructor shows a modal box.
			Assert.IsType<System.Drawing.Icon>(new System.Resources.ResourceManager(typeof(mFrmX2XML)).GetObject("$this.Icon"));
			ShowForm("", -1);
			Assert.Equal(16, mobj_form.Icon.Width);
			Find<TextBox>("mtxtSfolderPath").Text = mstr_folder;
			Assert.Equal("Results file path: " + mstr_folder + ".mzXML", Find<Label>("mlbl_ResultsFilePath").Text);
			Find<TextBox>("mtxtSfolderPath").Text = Path.Combine(mstr_folder, "missing");
			Assert.StartsWith("Results file path not defined", Find<Label>("mlbl_ResultsFilePath").Text);
		}

		[Fact]
		public void ConvertKeepsOnlyPeaksInMzRange()
		{
			string strFile = Path.Combine(mstr_folder, "run.txt");
			// Scan 1 has peaks at 150, 200 and 450.5, scan 2 at 1000 and 1000.5. The expected
			// pairs hold only if the form's default m/z bounds put 150 and 1000.5 outside the
			// range and 200 to 1000 inside.
			File.WriteAllText(strFile, "1 150 10\n1 200 20\n1,450.5,30\n\n2\t1000 40\n2 1000.5 50\n");
			ShowForm(strFile, 8);
			Find<CheckBox>("mchkMzRange").Checked = true;
			Assert.True(Find<TextBox>("mtxtMinMz").Enabled);
			ClickAndWait("mbtnConvertSfolder", "Done!");
			string strResults = Find<Label>("mlbl_ResultsFilePath").Text.Substring("Results file path: ".Length);
			Dictionary<int, List<float>> objScans = ReadMzXML(strResults);
			Assert.Equal(new float[] { 200, 20, 450.5f, 30 }, objScans[1]);
			Assert.Equal(new float[] { 1000, 40 }, objScans[2]);
			Assert.Equal(2, objScans.Count);
		}

		[Fact]
		public void UnzipAndConvertExtractsZipsThenConvertsFolder()
		{
			string strSource = Path.Combine(mstr_folder, "source");
			string strSFolder = Path.Combine(mstr_folder, "S1");
			Directory.CreateDirectory(strSource);
			Directory.CreateDirectory(strSFolder);
			File.WriteAllText(Path.Combine(strSource, "s001"), "1 300 5\n");
			File.WriteAllText(Path.Combine(strSource, "s002"), "2 400 6\n");
			// Zips s001 and s002 without subfolders into run1.zip.
			new FastZip().CreateZip(Path.Combine(strSFolder, "run1.zip"), strSource, false, "");
			ShowForm(strSFolder, 6);
			ClickAndWait("mbtnUnzipAndConvert", "Done!");
			// The archive is extracted into a folder named after it without the extension.
			Assert.True(File.Exists(Path.Combine(strSFolder, "run1", "s002")));
			// The whole S folder is read, .zip files skipped, so s001 supplies scan 1 and s002
			// scan 2.
			Dictionary<int, List<float>> objScans = ReadMzXML(strSFolder + ".mzXML");
			Assert.Equal(new float[] { 300, 5 }, objScans[1]);
			Assert.Equal(new float[] { 400, 6 }, objScans[2]);
		}

		[Fact]
		public void ImsFolderConvertsEachImfFile()
		{
			File.WriteAllText(Path.Combine(mstr_folder, "a.IMF"), "1 500 1\n");
			File.WriteAllText(Path.Combine(mstr_folder, "b.IMF"), "1 600 2\n");
			File.WriteAllText(Path.Combine(mstr_folder, "notes.txt"), "1 700 3\n");
			ShowForm(mstr_folder, 7);
			ClickAndWait("mbtnConvertSfolder", "Done!");
			// Each .IMF file becomes its own dataset, and its output is its name plus ".mzXML".
			Assert.Equal(new float[] { 600, 2 }, ReadMzXML(Path.Combine(mstr_folder, "b.IMF.mzXML"))[1]);
			Assert.True(File.Exists(Path.Combine(mstr_folder, "a.IMF.mzXML")));
			Assert.False(File.Exists(Path.Combine(mstr_folder, "notes.txt.mzXML")));
		}

		[Fact]
		public void ConvertFailureShowsErrorThenGivesButtonsBack()
		{
			// The dataset does not exist, so the conversion fails and exactly one error box is
			// expected.
			ShowForm(Path.Combine(mstr_folder, "missing.RAW"), 2);
			CloseMessageBoxes();
			ClickAndWait("mbtnConvertSfolder", "Cancelled!");
			Assert.Equal(1, mint_boxes_closed);
			Assert.True(Find<Button>("mbtnConvertSfolder").Enabled);
			Assert.True(Find<Button>("mbtnExit").Visible);
		}

		[Fact]
		public void AbortStopsConversionWithoutErrorBox()
		{
			string strFile = Path.Combine(mstr_folder, "big.txt");
			using (StreamWriter objWriter = new StreamWriter(strFile))
				for (int intLine = 0; intLine < 1000000; intLine++)
					objWriter.WriteLine("1 100 1");
			ShowForm(strFile, 8);
			CloseMessageBoxes();
			Find<Button>("mbtnConvertSfolder").PerformClick();
			Thread.Sleep(300);
			ClickAndWait("mbtnAbort", "Cancelled!");
			// Gives the watcher time to catch a late error box before the count is checked.
			Thread.Sleep(300);
			Assert.Equal(0, mint_boxes_closed);
			Assert.True(Find<Button>("mbtnConvertSfolder").Enabled);
		}

		[Fact]
		public void ConverterKeepsScanRangeAndRefusesUndefinedType()
		{
			string strFile = Path.Combine(mstr_folder, "run.RAW");
			File.WriteAllText(strFile, "1 100 1\n2 200 2\n3 300 3\n4 400 4\n");
			cls_X2XML objX2XML = new cls_X2XML();
			objX2XML.FileName = strFile;
			objX2XML.FileType = FileType.FINNIGAN;
			objX2XML.ConsiderScanRange = true;
			objX2XML.MinScan = 2;
			objX2XML.MaxScan = 3;
			objX2XML.ProcessDataset();
			// Scans 1 and 4 fall outside the inclusive range 2 to 3.
			Assert.Equal(new int[] { 2, 3 }, new List<int>(ReadMzXML(strFile + ".mzXML").Keys).ToArray());
			Assert.Equal(100, objX2XML.PercentDone);

			objX2XML.FileType = FileType.UNDEFINED;
			// The type check comes before the file check, so the message names the type even
			// though the file exists.
			Exception objError = Assert.ThrowsAny<Exception>(() => objX2XML.ProcessDataset());
			Assert.Contains("type", objError.Message);
		}
	}
}

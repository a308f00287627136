using System;

namespace X2XML
{
	/// <summary>
	/// The dataset types that the converter reads; UNDEFINED stands for no type chosen.
	/// </summary>
	public enum FileType
	{
		BRUKER,
		BRUKER_ASCII_PEAK_FILE,
		FINNIGAN,
		MICROMASS,
		AGILENT_TOF,
		SunExtrel,
		S_FILE,
		GARTEZA_IMS,
		ASCII,
		UNDEFINED
	}
}

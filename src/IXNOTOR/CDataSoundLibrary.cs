/*
 * Two data holders with the same sound fields, one deriving from CDataMono and one from CData;
 * neither type has any behavior of its own.
 */
using System;
using UnityEngine;

namespace IXNOTOR
{
	using Doi = System.String;
	using DateTime = System.String;
	using OutFormat = System.String;

	public class CDataMonoSoundLibrary : CDataMono
	{
		public string doi;
		public string soundFile;
		public string soundFileName;
		public bool externalsound;
		public string soundfilesource;
		public double duration;
	}

	public class CDataSoundLibrary : CData
	{
		// Output structure from a service perspective

		public string doi;
		public string soundFile;
		public string soundFileName;
		public bool externalsound;
		public string soundfilesource;
		public double duration;
	}
}

/*
 * Pairs a client-facing file name with the physical path where an uploaded file is kept, along
 * with a list type for holding several of them. Both strings default to empty, not null.
 */
using System;
using System.Collections.Generic;

namespace AlfaCore
{
	public class UploadedFile
	{
		String fileName = "";

		public String FileName { get { return fileName; } set { fileName = value; } }
		String physFilePath = "";
		public String PhysFilePath { get { return physFilePath; } set { physFilePath = value; } }

		public UploadedFile()
		{
		}

		public UploadedFile(String aFileName, String aPhysFilePath)
			: this()
		{
			fileName = aFileName;
			physFilePath = aPhysFilePath;
		}
	}

	/// <summary>
	/// A plain List of UploadedFile that adds no members of its own.
	/// </summary>
	public class UploadedFilesArray : List<UploadedFile>
	{
		public UploadedFilesArray()
			: base()
		{ }
	}
}

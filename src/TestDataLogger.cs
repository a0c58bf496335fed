/*
 * Writes or reads TestData records, one serialized record per line of a data file. In read mode,
 * the constructor loads every line into testDataList at once and Log does nothing. In write mode,
 * Log appends one line per call. Release closes the file in both modes.
 */
using System.Collections.Generic;

namespace TE
{
	public class TestDataLogger
	{
		private const float TIME_BETWEEN_POSITION_LOGGING = 5;

		private static readonly char[] CHAR_DATA_SEPARATOR_ARRAY = new char[] { CHAR_DATA_SEPARATOR };
		private const char CHAR_DATA_SEPARATOR = ' ';
		
		DataFileParser file;

		bool openedForReading;

		List<TestData> testDataList;
		
		public TestDataLogger(string filePath, bool read)
		{
			// The write-related flags follow !read, so the same file is opened for reading or for
			// writing but not both.
			this.file = new DataFileParser(filePath, true, !read, false, !read);

			this.openedForReading = read;
			
			if (read)
			{
				this.testDataList = new List<TestData>();

				string line = null;
				while (true)
				{
					line = this.file.GetLineStringReturnEOLAtEnd();
					if (line == null)
					{
						return;
					}
					// The cast throws if a line deserializes to anything other than TestData.
					this.testDataList.Add((TestData)TrueEngineSerializableEditableItemHelper.DeSerialize(line));
				}
			}
		}

		public void Log(TestData data)
		{
			if (this.openedForReading)
			{
				return;
			}

			string dataString = TrueEngineSerializableEditableItemHelper.Serialize(data);
			
			this.file.WriteLine(dataString);
		}
		
		public void Release()
		{
			if (this.file != null)
			{
				this.file.Close();
			}
		}
	}
}

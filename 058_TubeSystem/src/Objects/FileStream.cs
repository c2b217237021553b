namespace TubeSystem.Objects
{
	/// <summary>
	/// Class FileStream.
	/// </summary>
	/// <typeparam name="T"></typeparam>
	public static class FileStream<T> where T : class
	{
		/// <summary>
		/// Reads the file.
		/// </summary>
		/// <param name="fullFilePath">The full file path.</param>
		/// <returns></returns>
		public static T ReadFile(string fullFilePath)
		{
			// Stays null when the file does not exist, so callers must check the result before
			// use.
			T result = default(T);
			if (System.IO.File.Exists(fullFilePath))
			{
				var binaryTypeIO = new TubeStorage.Binary.BinaryTypeIO(RegisterKnownBinaryTubeScanTypes.Instance);
				using (var fs = new System.IO.FileStream(fullFilePath, System.IO.FileMode.Open))
				{
					using (var reader = new System.IO.BinaryReader(fs))
					{
						// The header has to be consumed before the object body, or the body read
						// starts at the wrong offset.
						binaryTypeIO.ReadStart(reader);
						result = binaryTypeIO.BinaryRead(reader);
					}
				}
			}
			return result;
		}
	}
}

/*
 * Converts a file to or from Base64 text while reporting progress through a callback, and offers
 * static helpers that do the same for byte arrays and strings. Process first calls OpenFile, which
 * loads files of up to kMaxFileSize bytes whole and for larger files only sets mHugeFileFlag.
 * Small files are converted in memory and written by SaveFile. Larger ones are read, converted and
 * written chunk by chunk through Encode or Decode. The chunk sizes are chosen so that the
 * converted chunks, written one after another, form a single result. Failures surface as
 * exceptions with a short message.
 */
using System;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using System.Xml.Serialization;
using System.IO;
using System.Text;

namespace Sysabex.WorkBox.Common
{
	public class Base64Converter
	{
		/// <summary>
		/// Format wrapper that puts a path in single quotes inside error messages, giving for
		/// example "Open input file 'a.txt' failed.".
		/// </summary>
		private static string kPluginLogPath = @"'{0}'";
		/// <summary>
		/// Chunk size for streamed encoding, and the size above which OpenFile declines to load a
		/// file. 1024*1024+2 = 1,048,578 = 3 × 349,526, so every full chunk encodes without '='
		/// padding. Chunks written one after another therefore form one valid Base64 text, and only
		/// the last chunk may carry padding.
		/// </summary>
		private static int	kMaxFileSize = 1024 * 1024 + 2;
		/// <summary>
		/// Chunk size for streamed decoding. 1,048,576 is a multiple of 4, so each full chunk holds
		/// whole 4-character groups and can be decoded on its own.
		/// </summary>
		private static int	kBufferSize = 1024 * 1024; 

		/// <summary>
		/// Set by OpenFile when the input exceeds kMaxFileSize. Process then streams the file
		/// instead of using the loaded array, which stays null.
		/// </summary>
		private bool mHugeFileFlag;

		private string msInputFilePath;
		private string mOutputFilelPath;
		private bool mEncode;
		/// <summary>
		/// Receives a percentage from 0 to 100. It must not be null, because Process calls it at
		/// once.
		/// </summary>
		private SetProgress mProgressFunction;
		
		public Base64Converter(string inputFilePath, string outputFilePath, bool encode, SetProgress progress)
		{
			this.msInputFilePath   = inputFilePath;
            this.mOutputFilelPath = outputFilePath;
			this.mEncode = encode;
			this.mProgressFunction = progress;
		}
		// Returns number of bytes remaining to be read in a stream.
		private long GetBytesRemaining(System.IO.Stream stream)
		{
			// Gives 0 for a stream that cannot be read, which makes the next chunk array empty.
			return stream.CanRead ? stream.Length - stream.Position - 0 : 0;
		}

		/// <summary>
		/// Writes the bytes exactly as they are, because BinaryWriter's encoding only affects chars
		/// and strings. FileMode.Create replaces any existing file, and any exception becomes a
		/// false return.
		/// </summary>
		private bool SaveFile(string fileName, byte[]data)
		{
			try
			{
				using (System.IO.FileStream PluginLogFileStream = new System.IO.FileStream(fileName,System.IO.FileMode.Create))
				{
					using (System.IO.BinaryWriter Writer = new System.IO.BinaryWriter(PluginLogFileStream,System.Text.Encoding.UTF8))
					{
						Writer.Write(data);
						return true;
					}
				}
			}
			catch
			{
				return false;                    
			}    
		}

		public void Process()
		{
			mProgressFunction(0);

			byte[] data;
			// OpenFile returns false both for a file too big to load and for a real failure. Only
			// a real failure, where mHugeFileFlag is still false, is an error at this point.
			if(!OpenFile(msInputFilePath, out data) && !mHugeFileFlag)
			{
				throw new Exception(string.Format("Open input file " + kPluginLogPath + " failed.", this.msInputFilePath));
			}

			if(mEncode)
			{
				byte[] outData = null;

				if (!mHugeFileFlag)
				{
					try
					{
						outData = Encode(data);
					}
					catch
					{
						mProgressFunction(0);
						throw new Exception("Encode failed.");
					}
					if(!SaveFile( this.mOutputFilelPath, outData))
					{
						mProgressFunction(0);
						throw new Exception("Save failed.");
					}
				}
				else
				{
					// Open failures are swallowed here and reported only after cleanup, so a
					// stream that did open is closed before the exception is thrown.
					FileStream inputStream  = null;
					FileStream outputStream = null;

					try
					{
						inputStream  = new FileStream(this.msInputFilePath,  FileMode.Open);
					}
					catch
					{}

					try
					{
						outputStream = new FileStream(this.mOutputFilelPath, FileMode.Create);
					}
					catch
					{}
					
					if(inputStream != null && outputStream != null)
					{
						BinaryWriter writer = new BinaryWriter(outputStream, System.Text.Encoding.UTF8);
						int count = 0;
						// count advances by a full chunk even for the shorter last chunk, so it
						// ends at or past the length. For a 3,000,000-byte file the chunks are
						// 1,048,578, 1,048,578 and 902,844 bytes and progress goes 35 then 70. The
						// loop ends with count 3,145,734, and 100 is then reported.
						while(count < inputStream.Length)
						{
                            // The array is reallocated only for the first chunk or when less than
                            // a chunk remains. Full middle chunks therefore reuse one buffer, and
                            // the last chunk gets an array of exactly the remaining size.
                            if(count == 0 || GetBytesRemaining(inputStream) < kMaxFileSize)
                            {
                                data = new byte[Math.Min(kMaxFileSize, GetBytesRemaining(inputStream))];
                            }
							inputStream.Read(data, 0, data.Length);
							try
							{
								outData = Encode(data);
							}
							catch
							{
								mProgressFunction(0);
								writer.Close();
								inputStream.Close();
								outputStream.Close();
								throw new Exception("Encode failed.");
							}
							try
							{
								writer.Write(outData);
							}
							catch
							{
								mProgressFunction(0);
								writer.Close();
								inputStream.Close();
								outputStream.Close();
								throw new Exception("Save failed.");
							}

							count += kMaxFileSize;
							if(count < inputStream.Length)
							{
								// Rounds the percentage and turns it into an int through its
								// string form. The final 100 is sent after the loop instead.
								mProgressFunction(int.Parse(Math.Round((count * 100d / (double)inputStream.Length)).ToString()));
							}
						}

						if(count >= inputStream.Length)
						{
							mProgressFunction(100);
						}

						writer.Close();
					}

					if(inputStream != null)
					{
						inputStream.Close();
					}

					if(outputStream != null)
					{
						outputStream.Close();
					}

					if(inputStream == null)
					{
						throw new Exception(string.Format("Open input file " + kPluginLogPath + " failed.", this.msInputFilePath));
					}
					else if(outputStream == null)
					{
						throw new Exception(string.Format("Open output file " + kPluginLogPath + " failed.", this.mOutputFilelPath));
					}
				}
			}
			else
			{
				byte[] outData = null;
				if (!mHugeFileFlag)
				{
					try
					{
						outData = Decode(data);
					}
					catch
					{
						throw new Exception("Decode failed.");
					}

					if(!SaveFile( this.mOutputFilelPath, outData))
					{
						throw new Exception("Save failed.");
					}
				}
				else
				{
					FileStream inputStream  = null;
					FileStream outputStream = null;
			
					try
					{
						inputStream  = new FileStream(this.msInputFilePath,  FileMode.Open);
					}
					catch
					{}

					try
					{
						outputStream = new FileStream(this.mOutputFilelPath, FileMode.Create);
					}
					catch
					{}
					
					if(inputStream != null && outputStream != null)
					{
						BinaryWriter writer = new BinaryWriter(outputStream, System.Text.Encoding.UTF8);
						int count = 0;
						while(count < inputStream.Length)
						{
							// Same chunking as the encode loop, but in steps of kBufferSize, so
							// each full chunk is a whole number of 4-character groups.
							if(count == 0 || GetBytesRemaining(inputStream) < kBufferSize)
							{
								data = new byte[Math.Min(kBufferSize, GetBytesRemaining(inputStream))];
							}
							inputStream.Read(data, 0, data.Length);
							try
							{
								outData = Decode(data);
							}
							catch
							{
								mProgressFunction(0);
								writer.Close();
								inputStream.Close();
								outputStream.Close();
								throw new Exception("Decode failed.");
							}
							try
							{
								writer.Write(outData);
							}
							catch
							{
								mProgressFunction(0);
								writer.Close();
								inputStream.Close();
								outputStream.Close();
								throw new Exception("Save failed.");
							}
							
							count += kBufferSize;
							if(count < inputStream.Length)
							{
								mProgressFunction(int.Parse(Math.Round(count * 100d / (double)inputStream.Length).ToString()));
							}
							
						}
						
						if(count >= inputStream.Length)
						{
							mProgressFunction(100);
						}
						
						writer.Close();
					}
					
					if(inputStream != null)
					{
						inputStream.Close();
					}
					
					if(outputStream != null)
					{
						outputStream.Close();
					}
					
					if(inputStream == null)
					{
						throw new Exception(string.Format("Open input file " + kPluginLogPath + " failed.", this.msInputFilePath));
					}
					else if(outputStream == null)
					{
						throw new Exception(string.Format("Open output file " + kPluginLogPath + " failed.", this.mOutputFilelPath));
					}
				}
			}
		}

		/// <summary>
		/// Base64 output is all ASCII, so narrowing each char to one byte loses nothing. The output
		/// is 4 × ceil(n/3) bytes long; for example, 5 input bytes give 8.
		/// </summary>
		public static byte[] Encode(byte[] data)
		{
			string outData = System.Convert.ToBase64String(data);
			char[] buffer = outData.ToCharArray();
			byte[] encodeData = new byte[buffer.Length];
			for(int i = 0; i < buffer.Length; i++)
			{
				encodeData[i] = (byte)buffer[i];
			}
			return encodeData;
		}

		/// <summary>
		/// The text is encoded as UTF-8 before Base64; Decode(string) reverses both steps.
		/// </summary>
		public static string Encode(string data)
		{
			byte[] dataArray = System.Text.Encoding.UTF8.GetBytes(data);
			return System.Convert.ToBase64String(dataArray);
		}

		/// <summary>
		/// Widens each byte to one char, the reverse of Encode(byte[]), then parses the text.
		/// Convert.FromBase64String throws FormatException for text that is not valid Base64.
		/// </summary>
		public static byte[] Decode(byte[] data)
		{
			byte[] outData = null;
			char[] buffer  = new char[data.Length];
			for(int i = 0; i < data.Length; i++)
			{
				buffer[i] = (char)data[i];
			}

			StringBuilder builder  = new StringBuilder(buffer.Length);
			builder.Append(buffer);
			string strData = builder.ToString();
			
			outData        =  System.Convert.FromBase64String(strData);

			return outData;
		}

		/// <summary>
		/// Decodes the Base64 text to bytes and reads them back as UTF-8 text.
		/// </summary>
		public static string Decode(string data)
		{
			byte[] inData = System.Convert.FromBase64String(data);

			Stream stream = new MemoryStream(inData);
			TextReader reader= new StreamReader(stream, System.Text.Encoding.UTF8);
			return reader.ReadToEnd();
		}
		
		/// <summary>
		/// Resets mHugeFileFlag on every call. For files up to kMaxFileSize bytes it returns true
		/// with the whole file in data. For larger files it returns false with data null and the
		/// flag set. If opening or reading fails, it returns false with the flag clear.
		/// </summary>
		private bool OpenFile(string inputFilePath, out byte[] data)
		{
			FileStream fileStream = null;
			this.mHugeFileFlag = false;
			data = null;

			try
			{
                fileStream = new FileStream(inputFilePath, FileMode.Open);
			}
			catch
			{
				return false;
			}
			if(fileStream.Length > kMaxFileSize)
			{
				mHugeFileFlag = true;
				fileStream.Close();
				return false;
			}

			try
			{
				data = new byte[fileStream.Length];;
                fileStream.Read(data, 0, (int)fileStream.Length);
				return true;
			}
			catch
			{
				return false;
			}
			finally
			{
				fileStream.Close();
			}

		}

        /// <summary>
        /// Maps each byte to the char with the same code (0–255); StringToArray reverses this for
        /// such strings.
        /// </summary>
        public static string ArrayToString(byte[] data)
        {
            StringBuilder builder = new StringBuilder(data.Length);
            for(int i = 0; i < data.Length; ++i)
            {
                builder.Append((char)data[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Keeps only the low 8 bits of each char, so chars above 0xFF do not round-trip through
        /// ArrayToString.
        /// </summary>
        public static byte[] StringToArray(string data)
        {
            byte[] array = new byte[data.Length];
            for(int i = 0; i < data.Length; ++i)
            {
                array[i] = (byte)data[i];
            }
            return array;
        }
        
        /// <summary>
        /// Reads a whole file into memory with no size limit, and returns null when opening or
        /// reading throws.
        /// </summary>
        public static byte[] LoadFile(string fileName)
		{
			FileStream fileStream = null;
            byte[] data = null;
			try
            {
				fileStream = new FileStream(fileName, FileMode.Open);
             }
            catch
            {
              return null;
            }
            try
            {

                data = new byte[fileStream.Length]; ;
                fileStream.Read(data, 0, (int)fileStream.Length);
                return data;
            }
            catch
            {
                return null;
            }
            finally
            {
                fileStream.Close();
            }

        }
	}
}

/*
 * Reads or writes a text file holding one value per line. The constructor opens a StreamReader or
 * StreamWriter right away, except for a writer with flushOnlyOnRequest set. In that buffered mode,
 * WriteLine only appends to an in-memory StringBuilder, and nothing reaches disk until Flush.
 * Flush writes the buffer to a temporary file beside the target and then swaps it in. The typed
 * GetLine readers parse the next line and most of them log a warning at end of file; Close
 * releases whichever stream is still open.
 */
using System;
using System.IO;
using System.Text;

namespace TE
{
    /// <summary>
    /// A parser for a data file, either for reading or for writing purposes.
    /// </summary>
    public class DataFileParser
    {
        /// <summary>
        /// True only when the constructor opened a reader or writer; it stays false in buffered
        /// write mode, where no stream is opened, and when the file is missing and may not be
        /// created.
        /// </summary>
        public readonly bool OpenedSuccesfully;

        private string filePath;
        private StreamReader reader;
        private StreamWriter writer;
        private bool openedForWriting;
        /// <summary>
        /// When true for a writer, lines are held in sb until Flush instead of going to disk one at
        /// a time.
        /// </summary>
        private bool flushOnlyOnRequest;
        private bool createFileIfDoesntExist;
        private System.Text.StringBuilder sb;

        /// <summary>
        /// Defaults to immediate, overwriting writes: flushOnlyOnRequest and appendToFileEnd are
        /// both false.
        /// </summary>
        public DataFileParser(string filePath, bool createFileIfDoesntExist, bool openForWriting) : this(filePath, createFileIfDoesntExist, openForWriting, false)
        {
        }

        /// <summary>
        /// Defaults appendToFileEnd to false, so a writer opened here replaces any existing
        /// content.
        /// </summary>
        public DataFileParser(string filePath, bool createFileIfDoesntExist, bool openForWriting, bool flushOnlyOnRequest)
            : this(filePath, createFileIfDoesntExist, openForWriting, flushOnlyOnRequest, false)
        {
        }

        public DataFileParser(string filePath, bool createFileIfDoesntExist, bool openForWriting,  bool flushOnlyOnRequest, bool appendToFileEnd)
        {
            this.filePath = filePath;
            this.openedForWriting = openForWriting;
            this.flushOnlyOnRequest = flushOnlyOnRequest;
            this.createFileIfDoesntExist = createFileIfDoesntExist;

            // Buffered write mode skips opening any stream here; the file is only written later by
            // Flush.
            if (!flushOnlyOnRequest || !openedForWriting)
            {
                if (System.IO.File.Exists(filePath))
                {
                    try
                    {
                        if (openedForWriting)
                        {
                            // With appendToFileEnd true the existing content is kept and new lines
                            // follow it; with false the file is overwritten.
                            writer = new StreamWriter(filePath, appendToFileEnd);
                        }
                        else
                        {
                            reader = new StreamReader(filePath);
                        }

                        OpenedSuccesfully = true;
                    }
                    catch (Exception e)
                    {
                        throw e;
                    }
                }
                else
                {
                    if (createFileIfDoesntExist)
                    {
                        // The new empty file's stream is closed at once so that the StreamWriter
                        // or StreamReader below can open the same path.
                        var fileInfo = new FileInfo(filePath);
                        var stream = fileInfo.Create();
                        stream.Close();
                        if (openedForWriting)
                        {
                            writer = new StreamWriter(filePath, appendToFileEnd);
                        }
                        else
                        {
                            reader = new StreamReader(filePath);
                        }

                        OpenedSuccesfully = true;
                    }
                    else
                    {
                        // No stream is opened on this path, so reader and writer stay null and
                        // OpenedSuccesfully stays false.
                        Log.Write("Data file " + filePath + " doesn't exist.", DebugLevel.Error);
                    }
                }
            }

            if (flushOnlyOnRequest)
            {
                // The buffer is created for readers too when the flag is set, but only WriteLine
                // and Flush use it.
                sb = new StringBuilder();
            }
        }
            
        public string FilePath { get { return filePath; } }

        public string GetLine()
        {
            // ReadLine returns null once the end of the stream is reached; the typed readers below
            // use that null to detect end of file.
            string line = reader.ReadLine();
            return line;
        }

        public bool GetLineBool()
        {
            string line = GetLine();
            if (line == null)
            {
                LogEofError();
                return false;
            }

            // The line must be an integer: "1" gives true, "0" gives false and any other nonzero
            // number such as "2" also gives true, while "true" fails to parse as Int16.
            return Convert.ToBoolean(Convert.ToInt16(line));
        }

        public int GetLineInt()
        {
            string line = GetLine();
            if (line == null)
            {
                LogEofError();
                return 0;
            }
            return ValueTypeStringConverter.Int(line);
        }

        public double GetLineDouble()
        {
            string line = GetLine();
            if (line == null)
            {
                LogEofError();
                return 0;
            }
            return ValueTypeStringConverter.Double(line);
        }

        /// <summary>
        /// Unlike the other typed readers, end of file is reported through lineExists rather than a
        /// logged warning, so callers can end a read loop without noise.
        /// </summary>
        public float GetLineFloat(out bool lineExists)
        {
            string line = GetLine();
            if (line == null)
            {
                lineExists = false;
                return 0;
            }
            
            lineExists = true;
            return ValueTypeStringConverter.Float(line);
        }

        public byte GetLineByte()
        {
            string line = GetLine();
            if (line == null)
            {
                LogEofError();
                return 0;
            }
            return ValueTypeStringConverter.Byte(line);
        }

        public string GetLineString()
        {
            string line = GetLine();
            if (line == null)
            {
                LogEofError();
                // End of file yields an empty string plus a warning, the same value an empty line
                // yields.
                return "";
            }

            return line;
        }

        /// <summary>
        /// Returns null at end of file without logging, for callers that read until null.
        /// </summary>
        public string GetLineStringReturnEOLAtEnd()
        {
            string line = GetLine();
            return line;
        }

        public void WriteLine(object lineValue)
        {
            // Check if it's IFormattable and in that case use
            // the invariant culture.
            string writeLineValue;
            if (lineValue is IFormattable)
            {
                // The invariant culture keeps numbers independent of the user's locale, e.g. 1.5
                // is written as "1.5" rather than "1,5", so the GetLine readers can parse it back.
                writeLineValue = ((IFormattable)lineValue).ToString(null, System.Globalization.CultureInfo.InvariantCulture);
            }
            else
            {
                writeLineValue = lineValue.ToString();
            }


            if (flushOnlyOnRequest)
            {
                // In buffered mode the line is only kept in memory until Flush writes it.
                sb.AppendLine(writeLineValue);
                return;
            }

            writer.WriteLine(writeLineValue);
            // Flushing after each line puts every value on disk immediately.
            writer.Flush();
        }

        /// <summary>
        /// Only works with DataFileParsers that were opened for writing.
        /// </summary>
        public void Flush()
        {
            if (flushOnlyOnRequest && openedForWriting)
            {
                // Writing to a temporary file first means the target is replaced only after the
                // whole buffer has been written.
                String tempFilePath = filePath + ".temp";
                bool ok = false;
                FileHandling.WaitForFileAccess(tempFilePath, true, this.createFileIfDoesntExist, 5000,
                    (stream) =>
                    {
                        try
                        {
                            // writer is reused for the temp stream and set back to null in
                            // finally, so a later Close finds nothing to flush.
                            writer = new StreamWriter(stream);
                            // The whole buffer is written; sb is not cleared, so a later Flush
                            // writes again every line buffered since construction.
                            writer.Write(sb.ToString());
                            ok = true;
                        }
                        catch (Exception ex)
                        {
                            Log.Write("Error flushing DataFileParser: ", ex, DebugLevel.ErrorNonCrashing);
                        }
                        finally
                        {
                            if (writer != null)
                            {
                                writer.Flush();
                                writer.Close();
                                writer.Dispose();
                                writer = null;
                            }
                        }
                    }
                );

                // The target file is only touched if writing the temp file succeeded.
                if (ok)
                {
                    bool success = FileHandling.TryUntilSuccess(filePath, 2000,
                        () => {
                            if (System.IO.File.Exists(filePath))
                            {
                                // File.Replace swaps the temp file in and keeps the previous
                                // contents as a .old backup; when no target exists yet, the temp
                                // file is moved into place instead.
                                System.IO.File.Replace(tempFilePath, filePath, filePath + ".old");
                            }
                            else
                            {
                                System.IO.File.Move(tempFilePath, filePath);
                            }
                        }
                    );
                    if (success)
                    {
                        Log.Write("Succesfully flushed to " + filePath + "!");
                    }
                    else
                    {
                        Log.Write("Problem copying user profile settings from temp file to " + filePath + ".");
                    }
                }
            }
            else
            {
                Log.Write("Trying to flush a non-flushable DataFileParser.", DebugLevel.Warning);
            }
        }

        /// <summary>
        /// Closes pointer and readers and finished its job.
        /// </summary>
        public void Close()
        {
            if (reader != null)
            {
                reader.Close();
            }
            // In buffered mode writer is null outside Flush, so Close writes nothing; Flush must
            // be called before Close or the buffered lines never reach the file.
            if (openedForWriting && writer != null)
            {
                writer.Flush();
                writer.Close();
            }
        }

        private void LogEofError()
        {
            Log.Write("End of file reached in data file " + filePath + ".", DebugLevel.Warning);
        }
    }
}

/*
 * Wraps another stream and, when given a dump file name, appends a text log of the traffic as hex
 * bytes. Reads are served one byte at a time from a 1024-byte read-ahead buffer and always fill
 * the full requested count or throw. Writes are logged byte by byte and then passed to the inner
 * stream in one call. StartSection and EndSection nest labelled, indented blocks in the log, and
 * the next bytes after each boundary start a new line marked R or W. Seeking, length, position and
 * flushing go straight to the inner stream.
 */
using System;
using System.IO;

[assembly: CLSCompliant(true)]

namespace LorleRen.MiriRex.Sync
{
    public class LoggedStream : System.IO.Stream
    {
        
        /// <summary>
        /// The wrapped stream; Dispose sets it to null.
        /// </summary>
        public System.IO.Stream stream;
        /// <summary>
        /// Null when no dump file was named; every logging step checks it first.
        /// </summary>
        StreamWriter dumpFile;
        int sectionLevel;
        /// <summary>
        /// True right after a section boundary, meaning the next byte starts a new line with an R
        /// or W marker. It starts false, so bytes logged before the first StartSection get no
        /// marker.
        /// </summary>
        bool firstByte;
        /// <summary>
        /// bufferPtr is the next unread byte in buffer and bufferLength the count from the last
        /// inner read; equal values mean the buffer is used up.
        /// </summary>
        int bufferPtr;
        int bufferLength;
        byte[] buffer = new byte[1024];

        public LoggedStream(System.IO.Stream stream, string dumpFileName)
        {
            this.stream = stream;
            if (dumpFileName != null)
            {
                // AppendText keeps earlier log content and adds to the end of the file.
                this.dumpFile = File.AppendText(dumpFileName);
            }
            else
            {
                this.dumpFile = null;
            }
            this.sectionLevel = 0;
        }

        /// <summary>
        /// <see cref="System.IO.Stream.Close"/>
        /// </summary>		
        public override void Close()
        {
            stream.Close();
            if (dumpFile != null)
                dumpFile.Close();
            base.Close();
        }

        ~LoggedStream()
        {
            // Closes the inner stream and the dump file when the object is finalized.
            Dispose();
        }
        
		/// <summary>
		/// <see cref="System.IO.Stream.Dispose()"/>
		/// </summary>		
		public void Dispose()
        {
            // Both resources are nulled after closing, so a second Dispose call does nothing.
            if (stream != null)
            {
                // delegates the calls...
                stream.Close();
                stream = null;
            }
            if (dumpFile != null)
            {
                dumpFile.Close();
                dumpFile = null;
            }
        }

        private void WriteIndent()
        {
            if (dumpFile != null)
            {
                // Ends the line of bytes in progress unless a section boundary already did, then
                // indents one space per open section.
                if (!firstByte) dumpFile.WriteLine();
                for (int i = 0; i < this.sectionLevel; i++)
                    dumpFile.Write(' ');
            }
        }

        /// <summary>
        /// Refills the buffer when it is used up. An inner read of 0 marks the end: the end marker
        /// is still written to the dump, and then a ProtocolException is thrown. An IOException is
        /// wrapped in NetworkException; other exceptions are rethrown.
        /// </summary>
        public byte ReadOneByte()
        {
            if (dumpFile != null && firstByte)
            {
                WriteIndent();
                dumpFile.Write('R');
                firstByte = false;
            }
            int ch;
            try
            {
                if (bufferPtr == bufferLength)
                {
                    bufferLength = this.stream.Read(buffer, 0, buffer.Length);
                    bufferPtr = 0;
                }
                ch = bufferLength > 0 ? buffer[bufferPtr++] : -1;
            }
            catch (IOException e)
            {
                throw new NetworkException("Can't read data from network", e);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            if (dumpFile != null)
            {
                dumpFile.Write(" {0:X2}", ch);
            }
            if (ch < 0) throw new ProtocolException("End of stream");
            return (byte)ch;
        }

        //This method rewrited with a simple loop 
        //because parspocket does not read all of the bytes the first time
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (dumpFile != null)
                dumpFile.Write("Read {0} bytes: ", count);
            // Loops over ReadOneByte, so the result is always count. If the inner stream ends
            // first, the bytes read so far stay in buffer and ProtocolException is thrown; asking
            // for 10 with 4 left stores 4 and then throws.
            for (int i = 0; i < count; i++)
            {
                buffer[offset + i] = ReadOneByte();
            }
            if (dumpFile != null)
                dumpFile.Write("\n");
            return count;

        }

        public void ReadToFile(int length, string fileName)
        {
            // Copies exactly length bytes into a new or overwritten file, passing length also as
            // the FileStream buffer size.
            FileStream outfile = File.Create(fileName, length);
            while (length-- > 0)
            {
                outfile.WriteByte(ReadOneByte());
            }
            outfile.Close();
        }

        /// <summary>
        /// Only logs the byte; the real write to the inner stream happens in Write.
        /// </summary>
        public void WriteOneByte(byte data)
        {
            if (dumpFile != null)
            {
                if (firstByte)
                {
                    WriteIndent();
                    dumpFile.Write('W');
                    firstByte = false;
                }
                dumpFile.Write(" {0:X2}", data);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (dumpFile != null)
                dumpFile.Write("Write {0} bytes: ", count);
            for (int i = 0; i < count; i++)
            {
                WriteOneByte(buffer[offset + i]);
            }
            // The whole range is forwarded in one call after logging.
            this.stream.Write(buffer, offset, count);
            if (dumpFile != null)
                dumpFile.Write("\n");
        }

        /// <summary>
        /// Writes "+header", indents later lines one more space, and makes the next byte start a
        /// fresh marked line. With no dump file nothing happens, not even tracking of the indent
        /// level.
        /// </summary>
        public void StartSection(string header)
        {
            if (dumpFile != null)
            {
                WriteIndent();
                dumpFile.Write('+');
                dumpFile.WriteLine(header);
                sectionLevel++;
                firstByte = true;
            }
        }

        /// <summary>
        /// A footer is logged as "-footer"; without one, only the pending line of bytes is ended.
        /// Each call should pair with an earlier StartSection, since the level is decremented
        /// without a check.
        /// </summary>
        public void EndSection(string footer)
        {
            if (dumpFile != null)
            {
                if (footer != null)
                {
                    WriteIndent();
                    dumpFile.Write('-');
                    dumpFile.WriteLine(footer);
                }
                else if (!firstByte)
                {
                    dumpFile.WriteLine();
                }
                sectionLevel--;
                firstByte = true;
            }
        }

        public void EndSection()
        {
            EndSection(null);
        }


        /// <summary>
        /// Sends the file's contents to the inner stream in 4096-byte chunks, bypassing Write, so
        /// the dump records only the file name and not the bytes.
        /// </summary>
        public void WriteFromFile(String fileName)
        {
            FileStream infile = File.OpenRead(fileName);
            if (dumpFile != null)
            {
                WriteIndent();
                dumpFile.Write("W from file \"{0}\"", fileName);
                firstByte = true;
            }
            byte[] buffer = new byte[4096];

            int nRead;

            while ((nRead = infile.Read(buffer, 0, 4096)) > 0)
                this.stream.Write(buffer, 0, nRead);
            infile.Close();
        }

        /// <summary>
        /// CanRead, CanSeek, CanWrite, Length, Position, Seek, SetLength and Flush act on the inner
        /// stream directly. Its Position includes bytes read ahead into buffer but not yet returned
        /// by ReadOneByte.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return this.stream.CanRead;
            }
        }

        public override bool CanSeek
        {
            get
            {
                return this.stream.CanSeek;
            }
        }

        public override bool CanWrite
        {
            get
            {
                return this.stream.CanWrite;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public override void Flush()
        {
            this.stream.Flush();
        }

        public override long Length
        {
            get
            {
                return this.stream.Length;
            }
        }

        public override long Position
        {
            get
            {
                return this.stream.Position;
            }
            set
            {
                this.stream.Position = value;
            }
        }

        [System.Diagnostics.DebuggerStepThrough]
        public override long Seek(long offset, SeekOrigin origin)
        {
            return this.stream.Seek(offset, origin);
        }

        [System.Diagnostics.DebuggerStepThrough]
        public override void SetLength(long value)
        {
            this.stream.SetLength(value);
        }
    }
}

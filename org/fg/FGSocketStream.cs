/*
 * Wraps a TCP network stream as a byte-at-a-time reader and writer, buffering up to memorySize
 * bytes in each direction. Until AllowEncryptDecrypt is called, bytes cross the socket unchanged.
 * After that, each outgoing buffer is encrypted and sent as one frame whose first memoryOffset
 * bytes hold the total frame length, low byte first, and next() reassembles incoming frames before
 * decrypting each one, however the socket splits or joins them. The read side is a small state
 * machine whose fields (length, read, start, ile, startPosition, memCrypto, cryptoRead) carry a
 * partial frame from one call of next() to the next. Writes reach the socket only when nextPut
 * overflows the buffer or flush is called.
 */
using System;
using System.Net.Sockets;
using System.IO;
using static SerwerWspolneNamespace.Kryptografia;
using org.fg.sORB;
using System.Security.Cryptography;

namespace org.fg
{
	public class FGSocketStream : IDisposable
	{
		/// <summary>
		/// Built by AllowEncryptDecrypt from the key string and supplies the encrypt and decrypt
		/// transforms; it stays null while the stream is in plain mode.
		/// </summary>
		private AlgRijndael aes = null;

		private TcpClient mTcpClient = null;
		/// <summary>
		/// Every read and write, in either mode, goes through this stream. It is null until a
		/// client is set, so the parameterless constructor must be followed by setTcpClient before
		/// any I/O.
		/// </summary>
		private NetworkStream mStream = null;

		/// <summary>
		/// Decrypting view over memCrypto for the frame being received; in the duzaPaczka state it
		/// stays open across calls while more ciphertext is appended beneath it.
		/// </summary>
		private CryptoStream cryptoRead = null;
		private CryptoStream cryptoWrite = null;

		/// <summary>
		/// Holds one frame's ciphertext, plus its header on the write side. Closing a CryptoStream
		/// also closes the stream under it, so a fresh MemoryStream replaces this one after every
		/// finished frame.
		/// </summary>
		private MemoryStream memCrypto = null;

		/// <summary>
		/// Plaintext size of one frame: nextPut sends once this many bytes are buffered, so a
		/// decrypted frame fits into mReadBuffer, which has the same size.
		/// </summary>
		private int memorySize = 1000;
		/// <summary>
		/// Header size in bytes; the header holds the frame length, with the header itself counted,
		/// in little-endian order.
		/// </summary>
		private int memoryOffset = 4;

		private byte[] mWriteBuffer;
		private byte[] mReadBuffer;
		/// <summary>
		/// Receives raw ciphertext from the socket; it is twice memorySize and can hold the tail of
		/// one frame followed by the start of the next.
		/// </summary>
		private byte[] mReadBufferEncrypted;

        /// <summary>
        /// Read-side states: nowaPaczka reads a fresh chunk and parses a header at the buffer's
        /// front, czesciowaPaczka parses a header from bytes left over after the previous frame,
        /// and duzaPaczka keeps reading until a frame spanning several socket reads is complete.
        /// </summary>
        private enum Paczka
        {
            nowaPaczka, czesciowaPaczka, duzaPaczka
        };

        /// <summary>
        /// length is the decoded frame length, header included; read counts the bytes of that frame
        /// received so far, header included; position only saves memCrypto's read position while
        /// appending.
        /// </summary>
        private long length = 0;
        private long position = 0;
        private long read = 0;

        /// <summary>
        /// Number of leftover bytes already at the front of mReadBufferEncrypted, so the next
        /// socket read lands after them; it is nonzero only when less than a whole header remained.
        /// </summary>
        private int startPosition = 0;

        private Paczka paczka = Paczka.nowaPaczka;

        /// <summary>
        /// Offset and count of the unconsumed bytes in mReadBufferEncrypted that follow the last
        /// decoded frame; the czesciowaPaczka state uses them.
        /// </summary>
        private int start = 0, ile = 0;

		/// <summary>
		/// Count of valid plaintext bytes in mReadBuffer, and the index of the next one that next()
		/// returns.
		/// </summary>
		private int mReadValidDecryptedBytes = 0;
		private int mReadIndex = 0;

		private int mReadValidBytes = 0;

		/// <summary>
		/// Number of bytes waiting in mWriteBuffer.
		/// </summary>
		private int mWriteIndex = 0;

        /// <summary>
        /// Leaves mStream unset; setTcpClient must be called before next, nextPut or flush.
        /// </summary>
        public FGSocketStream() {
            PrepareStreams();
        }

		public FGSocketStream(TcpClient client){

			setTcpClient(client);

            PrepareStreams();
        }

		private bool allowEncryptDecrypt = false;
        private string md5 = "";
		/// <summary>
		/// Switches both directions to encrypted framing. Only the first call has an effect; later
		/// calls are ignored, even with another key. Unread bytes in mReadBuffer are still returned
		/// first, and bytes pending in mWriteBuffer go out encrypted on the next send.
		/// </summary>
		public void AllowEncryptDecrypt(string md5) {
			if (!allowEncryptDecrypt) {
				
                this.md5 = md5;

                allowEncryptDecrypt = true;

                aes = new AlgRijndael(md5);
				
				return;
			}
		}

		/// <summary>
		/// Allocates the buffers: the read and write buffers hold memorySize bytes, and the
		/// ciphertext buffers hold twice that.
		/// </summary>
		private void PrepareStreams(){
			memCrypto = new MemoryStream(2 * this.memorySize);
			mReadBuffer = new byte[this.memorySize];
			mWriteBuffer = new byte[this.memorySize];
			this.mReadBufferEncrypted = new byte[2 * this.memorySize];
			mWriteIndex = 0;
		}
	
		/// <summary>
		/// Returns the next received byte and blocks on the socket only when mReadBuffer is used
		/// up. In encrypted mode it loops through the frame states until a frame decrypts to at
		/// least one byte; a frame that decrypts to nothing is skipped. A socket read of zero bytes
		/// means the peer closed the connection, and the method throws.
		/// </summary>
		public byte next(){

			if(mReadIndex < mReadValidDecryptedBytes) {

				mReadIndex++;

				return mReadBuffer[mReadIndex-1];
				
			}else{ 

				if(allowEncryptDecrypt){

                    while(true)
                    {
                        switch (paczka)
                        {
                            case Paczka.nowaPaczka:
                                #region Nowa paczka

                                // New data is appended after any carried-over bytes, and the
                                // carried-over bytes are then added to the count, so the buffer is
                                // measured from index 0.
                                mReadValidBytes = mStream.Read(mReadBufferEncrypted, startPosition, mReadBufferEncrypted.Length - startPosition);
                                Logger.ErrorMsg(Logger.Tags.OTHER, "ODEBRANO: " + mReadValidBytes, null, null);

                                if (startPosition > 0)
                                    mReadValidBytes += startPosition;

                                startPosition = 0;

                                read = mReadValidBytes;

                                // The count can be zero only when the socket returned nothing and
                                // no bytes were carried over.
                                if (mReadValidBytes == 0) {
                                    Logger.ErrorMsg(Logger.Tags.FGSS_EX, "Socket read error", null, null);
                                    throw new Exception("Socket read error");
                                }

                                // There is not yet a whole header: the bytes stay at the front and
                                // the loop reads again.
                                if (mReadValidBytes < memoryOffset)
                                {
                                    startPosition = mReadValidBytes;
                                    break;
                                }

                                length = 0;

                                // Decodes the little-endian header: bytes 36,1,0,0 give 1*256+36 =
                                // 292.
                                for (int a = memoryOffset-1; a > 0; a--)
                                {
                                    length += mReadBufferEncrypted[a];
                                    length <<= 8;
                                }
                                length += mReadBufferEncrypted[0];

                                // A length smaller than its own header is rejected.
                                if (length < memoryOffset)
                                {
                                    Logger.ErrorMsg(Logger.Tags.FGSS_EX, "Invalid packet length", null, null);
                                    throw new Exception("Invalid packet length");
                                }

                                // Exactly one whole frame arrived: its body, the bytes after the
                                // header, is decrypted at once, and the next call starts from a
                                // fresh state.
                                if (length == read)
                                {
                                    memCrypto.Write(mReadBufferEncrypted, memoryOffset, (int)(read - memoryOffset));

                                    cryptoRead = new CryptoStream(memCrypto, aes.getDecryptorTransform(), CryptoStreamMode.Read);

                                    // The decryptor reads memCrypto from its current position,
                                    // which is why the position is rewound after writing.
                                    memCrypto.Position = 0;

                                    // A single Read fills at most memorySize bytes, which matches
                                    // the most plaintext nextPut puts into one frame.
                                    mReadValidDecryptedBytes = cryptoRead.Read(mReadBuffer, 0, mReadBuffer.Length);

                                    cryptoRead.Close();

                                    memCrypto = new MemoryStream(2 * this.memorySize);

                                    paczka = Paczka.nowaPaczka;

                                    if(mReadValidDecryptedBytes > 0)
                                    {
                                        mReadIndex = 1;
                                        return mReadBuffer[0];
                                    }
                                }
                                else if (length < read)
                                {
                                    memCrypto.Write(mReadBufferEncrypted, memoryOffset, (int)(length - memoryOffset));

                                    cryptoRead = new CryptoStream(memCrypto, aes.getDecryptorTransform(), CryptoStreamMode.Read);

                                    memCrypto.Position = 0;

                                    mReadValidDecryptedBytes = cryptoRead.Read(mReadBuffer, 0, mReadBuffer.Length);
                                    
                                    cryptoRead.Close();

                                    memCrypto = new MemoryStream(2 * this.memorySize);

                                    start = (int)length;
                                    ile = (int)(read - length);

                                    paczka = Paczka.czesciowaPaczka;

                                    if (mReadValidDecryptedBytes > 0)
                                    {
                                        mReadIndex = 1;
                                        return mReadBuffer[0];
                                    }
                                }
                                else if (length > read)
                                {
                                    memCrypto.Write(mReadBufferEncrypted, memoryOffset, (int)(read - memoryOffset));

                                    cryptoRead = new CryptoStream(memCrypto, aes.getDecryptorTransform(), CryptoStreamMode.Read);

                                    memCrypto.Position = 0;

                                    paczka = Paczka.duzaPaczka;
                                }

                                // Leaving the switch without returning re-enters the loop in the
                                // new state.
                                break;

                                #endregion
                            case Paczka.czesciowaPaczka:
                                #region Czesciowa paczka

                                // There are fewer leftover bytes than a header: they move to the
                                // buffer's front, and nowaPaczka reads the rest after them.
                                // Example: start 995 and ile 3 copy bytes 995..997 to 0..2 and set
                                // startPosition to 3.
                                if (ile < memoryOffset)
                                {
                                    for (int a = 0; a < ile; a++)
                                    {
                                        mReadBufferEncrypted[a] = mReadBufferEncrypted[start + a];
                                    }

                                    startPosition = ile;
                                    paczka = Paczka.nowaPaczka;
                                    break;
                                }

                                // The header now starts at start instead of 0. read is reset so it
                                // can count this frame's bytes if the frame turns out to be
                                // incomplete.
                                length = 0;
                                read = 0;

                                for (int a = memoryOffset-1; a > 0; a--)
                                {
                                    length += mReadBufferEncrypted[start + a];
                                    length <<= 8;
                                }
                                length += mReadBufferEncrypted[start];

                                if (length < memoryOffset)
                                {
                                    Logger.ErrorMsg(Logger.Tags.FGSS_EX, "Invalid packet length", null, null);
                                    throw new Exception("Invalid packet length");
                                }

                                if (length == ile)
                                {
                                    memCrypto.Write(mReadBufferEncrypted, start + memoryOffset, ile - memoryOffset);

                                    cryptoRead = new CryptoStream(memCrypto, aes.getDecryptorTransform(), CryptoStreamMode.Read);

                                    memCrypto.Position = 0;

                                    mReadValidDecryptedBytes = cryptoRead.Read(mReadBuffer, 0, mReadBuffer.Length);

                                    cryptoRead.Close();

                                    memCrypto = new MemoryStream(2 * this.memorySize);

                                     paczka = Paczka.nowaPaczka;

                                    if(mReadValidDecryptedBytes > 0)
                                    {
                                        mReadIndex = 1;
                                        return mReadBuffer[0];
                                    }
                                }
                                else if (length < ile)
                                {
                                    memCrypto.Write(mReadBufferEncrypted, start + memoryOffset, (int)(length - memoryOffset));

                                    cryptoRead = new CryptoStream(memCrypto, aes.getDecryptorTransform(), CryptoStreamMode.Read);

                                    memCrypto.Position = 0;
                            
                                    mReadValidDecryptedBytes = cryptoRead.Read(mReadBuffer, 0, mReadBuffer.Length);

                                    cryptoRead.Close();

                                    memCrypto = new MemoryStream(2 * this.memorySize);

                                    start = (int)(start + length);
                                    ile = (int)(ile - length);

                                    paczka = Paczka.czesciowaPaczka;

                                    if (mReadValidDecryptedBytes > 0)
                                    {
                                        mReadIndex = 1;
                                        return mReadBuffer[0];
                                    }
                                }
                                else if (length > ile)
                                {
                                    memCrypto.Write(mReadBufferEncrypted, start + memoryOffset, ile - memoryOffset);

                                    cryptoRead = new CryptoStream(memCrypto, aes.getDecryptorTransform(), CryptoStreamMode.Read);

                                    memCrypto.Position = 0;

                                    paczka = Paczka.duzaPaczka;

                                    read += ile;
                                }

                                break;

                                #endregion
                            case Paczka.duzaPaczka:
                                #region Duza paczka

                                // startPosition is always 0 when this state runs, so each chunk
                                // lands at the buffer's front and is appended from index 0.
                                mReadValidBytes = mStream.Read(mReadBufferEncrypted, startPosition, mReadBufferEncrypted.Length);
                                Logger.ErrorMsg(Logger.Tags.OTHER, "ODEBRANO: " + mReadValidBytes, null, null);

                                read += mReadValidBytes;

                                if (mReadValidBytes == 0) {
                                    Logger.ErrorMsg(Logger.Tags.FGSS_EX, "Socket read error", null, null);
                                    throw new Exception("Socket read error");
                                }

                                if (length == read)
                                {
                                    // Appends at the end of memCrypto while keeping the
                                    // decryptor's read position, then restores that position.
                                    position = memCrypto.Position;
                                    memCrypto.Position = memCrypto.Length;
                                    memCrypto.Write(mReadBufferEncrypted, 0, mReadValidBytes);
                                    memCrypto.Position = position;

                                    // cryptoRead was opened when the frame started, so this read
                                    // decrypts the whole accumulated body.
                                    mReadValidDecryptedBytes = cryptoRead.Read(mReadBuffer, 0, mReadBuffer.Length);

                                    cryptoRead.Close();

                                    memCrypto = new MemoryStream(2 * this.memorySize);

                                    paczka = Paczka.nowaPaczka;

                                    if (mReadValidDecryptedBytes > 0)
                                    {
                                        mReadIndex = 1;
                                        return mReadBuffer[0];
                                    }
                                }
                                else if (length < read)
                                {
                                    // Only part of this chunk belongs to the frame. Example:
                                    // length 1500 and read 1800 after a chunk of 800 give len =
                                    // 1500 - (1800 - 800) = 500, so bytes 500..799 (ile 300) start
                                    // the next frame.
                                    int len = (int)(length - (read - mReadValidBytes));
                                    position = memCrypto.Position;
                                    memCrypto.Position = memCrypto.Length;
                                    memCrypto.Write(mReadBufferEncrypted, 0, len);
                                    memCrypto.Position = position;

                                    mReadValidDecryptedBytes = cryptoRead.Read(mReadBuffer, 0, mReadBuffer.Length);
                                   
                                    cryptoRead.Close();

                                    memCrypto = new MemoryStream(2 * this.memorySize);
                                    
                                    start = len;
                                    ile = mReadValidBytes - len;
                                    paczka = Paczka.czesciowaPaczka;

                                    if (mReadValidDecryptedBytes > 0)
                                    {
                                        mReadIndex = 1;
                                        return mReadBuffer[0];
                                    }
                                }
                                else if (length > read)
                                {
                                    // The frame is still incomplete: the chunk is appended and the
                                    // loop reads again.
                                    position = memCrypto.Position;
                                    memCrypto.Position = memCrypto.Length;
                                    memCrypto.Write(mReadBufferEncrypted, 0, mReadValidBytes);
                                    memCrypto.Position = position;

                                    paczka = Paczka.duzaPaczka;
                                }
                                
                                break;

                                #endregion
                        }

                    }
				}

				// Plain mode: socket bytes pass straight through, up to memorySize per read.
				mReadValidDecryptedBytes =  mStream.Read(mReadBuffer, 0, mReadBuffer.Length);

                Logger.ErrorMsg(Logger.Tags.OTHER, "ODEBRANO: " + mReadValidDecryptedBytes, null, null);

                if (mReadValidDecryptedBytes == 0) {
					Logger.ErrorMsg(Logger.Tags.FGSS_EX, "Socket read error",null, null);
					throw new Exception("Socket read error");
				}
				
				// return first char
				mReadIndex = 1;
				return mReadBuffer[0];
				
			}

		}

		/// <summary>
		/// Buffers one byte for sending. When the buffer already holds memorySize bytes, it first
		/// sends them, as one encrypted frame or as raw bytes, and then stores b as the first byte
		/// of the new buffer. A send therefore happens only when the byte after a full buffer
		/// arrives.
		/// </summary>
		public void nextPut(byte b){

			// wysłanie całego buforu jeżeli bufor jest pełny
			if (mWriteIndex < memorySize) {
					
				mWriteBuffer[mWriteIndex] = b;
					
				mWriteIndex++;

			}else{
				
				#region wysłanie całego buforu
				if(allowEncryptDecrypt){

					// Reserves the header bytes; they are overwritten with the real length once
					// the ciphertext size is known.
					for(int a = 0; a < memoryOffset; a++)
						memCrypto.WriteByte(0);

					cryptoWrite = new CryptoStream(memCrypto, aes.getEncryptorTransform(), CryptoStreamMode.Write);

					cryptoWrite.Write(mWriteBuffer, 0, mWriteIndex);

					// FlushFinalBlock writes the encryptor's last block, so memCrypto then holds
					// the complete ciphertext.
					cryptoWrite.FlushFinalBlock();
                    
                    // The frame length includes the header. Each header byte takes the next 8
                    // bits, low byte first, so 292 becomes 36,1,0,0.
                    length = memCrypto.Length;
                    position = memCrypto.Position;

                    memCrypto.Position = 0;

                    for (int a = 0; a < memoryOffset; a++)
                        memCrypto.WriteByte((byte)(length >> (a * 8)));

                    memCrypto.Position = position;

                    // The frame is sent and its length logged before cryptoWrite is closed,
                    // because closing it closes memCrypto and Length would then throw.
                    mStream.Write(memCrypto.ToArray(), 0, (int)memCrypto.Length);

                    Logger.ErrorMsg(Logger.Tags.OTHER, "WYSŁANO: " + ((int)memCrypto.Length), null, null);

                    mStream.Flush();

					cryptoWrite.Close();

					memCrypto = new MemoryStream(2 * this.memorySize);

				}else{
                    mStream.Write(mWriteBuffer, 0, mWriteIndex);
                    Logger.ErrorMsg(Logger.Tags.OTHER, "WYSŁANO: " + (mWriteIndex), null, null);
				}

				// The full buffer has been sent; b starts the next one.
				mWriteIndex = 1;

				mWriteBuffer[0] = b;
				#endregion
			}

		}

		/// <summary>
		/// Sends whatever is buffered, even nothing: in encrypted mode an empty buffer still yields
		/// a frame with a header and whatever the encryptor emits for empty input. The write index
		/// then returns to 0.
		/// </summary>
		public void flush(){

			#region wysłanie całego buforu
			if(allowEncryptDecrypt){

                for (int a = 0; a < memoryOffset; a++)
					memCrypto.WriteByte(0);

				cryptoWrite = new CryptoStream(memCrypto, aes.getEncryptorTransform(), CryptoStreamMode.Write);

				cryptoWrite.Write(mWriteBuffer, 0, mWriteIndex);

				cryptoWrite.FlushFinalBlock();

                #region zapisanie długości

                length = memCrypto.Length;
                position = memCrypto.Position;
                
                memCrypto.Position = 0;

                for (int a = 0; a < memoryOffset; a++)
                    memCrypto.WriteByte((byte)(length >> (a * 8)));

                memCrypto.Position = position;
                #endregion

                mStream.Write(memCrypto.ToArray(), 0, (int)memCrypto.Length);

                mStream.Flush();
				
				cryptoWrite.Close();

				memCrypto = new MemoryStream(2 * this.memorySize);

			}else{
                mStream.Write(mWriteBuffer, 0, mWriteIndex);
                Logger.ErrorMsg(Logger.Tags.OTHER, "WYSŁANO: " + (mWriteIndex), null, null);
			}
			#endregion

			mWriteIndex = 0;

		}

		/// <summary>
		/// Takes the client's network stream, which both modes use for reading and writing.
		/// </summary>
		public void setTcpClient(TcpClient client){
			mTcpClient = client;
			mStream = client.GetStream();
		}

        /// <summary>
        /// Releases the key object, the network stream, any crypto streams and the scratch stream,
        /// each in its own try so that one failure does not stop the rest. The TcpClient itself is
        /// left to its owner.
        /// </summary>
        public void Dispose()
        {
            if (aes != null)
            {
                try
                {
                    aes.Dispose();
                }
                catch { }
            }

            if (mStream != null)
            {
                try
                {
                    mStream.Close();
                }
                catch { }
            }

            if (cryptoRead != null)
            {
                try
                {
                    cryptoRead.Clear();
                }
                catch { }

                try
                {
                    cryptoRead.Close();
                }
                catch { }
            }

            if (cryptoWrite != null)
            {
                try
                {
                    cryptoWrite.Clear();
                }
                catch { }

                try
                {
                    cryptoWrite.Close();
                }
                catch { }
            }

            if (memCrypto != null)
            {
                try
                {
                    memCrypto.Close();
                }
                catch { }
            }
        }
	}
}

using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace SerwerWspolneNamespace
{
	/// <summary>
	/// Summary description for Kryptografia.
	/// </summary>
	public class Kryptografia
	{
		public Kryptografia()
		{
		}
		
		/*********************************
          class AlgRijndael
        **********************************/
		/// <summary>Klasa obudowujaca algorytm RIJNDAEL z MicroSoft Crypto</summary>
		public class AlgRijndael:IDisposable
		{
			private int maxBuff = 4096;
			private SymmetricAlgorithm x_alg = null; 
				
			public AlgRijndael(string key)
			{
				init();
				x_alg.Key = preparedKey(key);
			}
			/// <summary>Konstruktor bez jakichkolwiek parametrow</summary>
			public AlgRijndael()
			{
			}

			#region private method
			/// <summary>Funkcja inicjalizuje algorytm (MicroSoft Crypto) odpowiednimi ustawieniami</summary>
			private void init()
			{
				if (x_alg != null) x_alg.Clear(); 
				
				x_alg = SymmetricAlgorithm.Create("Rijndael");
				
				byte[] iv = new byte[] { 153, 2, 3, 4, 5, 6, 7, 8, 9, 16, 17, 18, 19, 20, 21, 22 };
				
				x_alg.KeySize   = 128;//bit
				x_alg.BlockSize = 128;//bit
				x_alg.FeedbackSize = 128;//bit
				x_alg.IV        = iv;
				x_alg.Mode      = CipherMode.CBC;
				x_alg.Padding   = PaddingMode.PKCS7;
			}
			/// <summary>Metoda tworzy ICryptoTransform dla odszyfrowania danych</summary>
			/// <returns>ICryptoTransform</returns>
			public ICryptoTransform getDecryptorTransform()
			{
				return x_alg.CreateDecryptor();
			}
			/// <summary>Metoda tworzy ICryptoTransform dla zaszyfrowania danych</summary>
			/// <returns>ICryptoTransform</returns>
			public ICryptoTransform getEncryptorTransform()
			{
				return x_alg.CreateEncryptor();
			}
			#endregion

			#region public method
			/// <summary>Metoda szyfruje dane i zwraca zaszyfrowane dane (Rijndael)</summary>
			/// <param name="key">Klucz do szyfrowania danych</param>
			/// <param name="plainData">Dane, ktore nalezy zaszyfrowac</param>
			/// <returns>Zaszyfrowane dane (Rijndael)</returns>
			public byte[] Encrypt(string key, byte[] plainData,int length)
			{
				init();
				x_alg.Key = preparedKey(key);
				return  Encrypt(plainData,length);
			}
			/// <summary>Metoda szyfruje dane i zwraca zaszyfrowane dane (Rijndael)</summary>
			/// <param name="plainData">Dane, ktore nalezy zaszyfrowac</param>
			/// <returns>Zaszyfrowane dane (Rijndael)</returns>
			private byte[] Encrypt(byte[] plainData, int length)
			{
				ICryptoTransform transform = getEncryptorTransform();

				MemoryStream mStream = new MemoryStream();
				CryptoStream  cStream = new CryptoStream(mStream, transform,CryptoStreamMode.Write);
			
				try
				{
					cStream.Write(plainData, 0, length);
					cStream.FlushFinalBlock();
					
					cStream.Close();

					return mStream.ToArray();;
				}
				finally 
				{
					mStream.Close(); 
					transform.Dispose();
					x_alg.Clear();
				}
			}
			/// <summary>Funkcja odszyfrowuje dane</summary>
			/// <param name="key">Klucz do odszyfrowania danych</param>
			/// <param name="cipherData">Szyfr</param>
			/// <returns>Dane w postaci Byte[]</returns>
			public byte[] Decrypt(string key, byte[] cipherData,int length)
			{
				init();
				x_alg.Key = preparedKey(key);
				return Decrypt(cipherData,length);
			}
			/// <summary>Funkcja odszyfrowuje dane</summary>
			/// <param name="cipherData">Szyfr</param>
			/// <returns>Dane w postaci Byte[]</returns>
			private byte[] Decrypt(byte[] cipherData, int length)
			{
				if (length >= maxBuff) throw new Exception("Za duze dane do szyfrowania");
				
				byte[] buffer = new Byte[maxBuff];
				
				MemoryStream mStream = new MemoryStream(cipherData, 0, length);
				CryptoStream cStream = new CryptoStream(mStream, getDecryptorTransform(), CryptoStreamMode.Read);

				try
				{	
					int nBytesRead = cStream.Read(buffer, 0, buffer.Length);

					byte[] odczytane = new byte[nBytesRead];
					for(int i=0;i<nBytesRead;i++) odczytane[i] = buffer[i]; 

					return odczytane;
				}
				finally
				{
					cStream.Close();
					mStream.Close();
					x_alg.Clear();	
				}
			}
			#endregion

			private byte[] preparedKey(string key)
			{
                //generowanie klucza do szyfrowania danych
				byte[] keyData = Encoding.Default.GetBytes(key);

				byte[] preKey = keyData;
				if (keyData.Length < 16)
				//Wyrownanie glugosci klucza do 16 bajtow, jezeli key jest za krotki
				{
					preKey = new byte[16];
					for(int i=0;i<16;i++)
					{
						preKey[i] = keyData[i % keyData.Length];
					}
				}
				else 
				if (keyData.Length > 16)
				{
					preKey = new byte[16];
					for(int i=0;i<16;i++) preKey[i] = keyData[i];
				}
				return preKey;
			}
			#region IDisposable Members

			public void Dispose()
			{
				if (x_alg != null)
				{
					x_alg.Clear();
				}
			}

			#endregion
		}
		/*********************************
          class AlgSHA1
        **********************************/
		/// <summary>Klasa obudowujaca algorytm SH1 z MicroSoft Crypto</summary>
		public class AlgSHA1
		{
			//*************************************************
			//* 160 bit (20 Byte)
			/// <summary>Metoda szyfruje dane i zwraca zaszyfrowane dane - wykorzystuje SHA1CryptoServiceProvider.ComputeHash (wymagany ascii - 160 bit)</summary>
			public static byte[] Encrypt (string plainData)
			{
				//string to byte
				byte[] plainBytes = Encoding.ASCII.GetBytes(plainData);
						
				//nowa isntancja SHA1
				SHA1 sha = SHA1.Create();

				//Zaszyfruj dane
				byte[] result = sha.ComputeHash (plainBytes);

				//Zwolnij zasoby SHA1.
				sha.Clear();

				return result;
			}
			public static string EncryptAndGetString(string plainData)
			{
				byte[] skrot = Encrypt(plainData);
				return Encoding.ASCII.GetString(skrot,0,skrot.Length);
			}
		}
				  
		/*********************************
          class AlgMD5
        **********************************/
		/// <summary>Klasa obudowujaca algorytm MD5 z MicroSoft Crypto</summary>
		public class AlgMD5
		{
			//*************************************************
			//* 128 bit (16 Byte)
			/// <summary>Metoda szyfruje dane i zwraca zaszyfrowane dane - wykorzystuje MD5CryptoServiceProvider.ComputeHash (wymagany ascii - 128 bit)</summary>
			public static byte[] Encrypt (string plainData)
			{
				//string to byte
				byte[] plainBytes = Encoding.ASCII.GetBytes(plainData);
						
				//nowa isntancja MD5
				MD5 md = MD5.Create();

				//Zaszyfruj dane
				byte[] result = md.ComputeHash (plainBytes);

				//Zwolnij zasoby MD5.
				md.Clear();

				return result;
			}
			public static string EncryptAndGetString(string plainData)
			{
				byte[] skrot = Encrypt(plainData);
				return Encoding.ASCII.GetString(skrot,0,skrot.Length);
			}
		}
	}
}

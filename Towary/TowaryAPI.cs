/*
 * Serves product data from the accounting database to a mobile client: single-product details,
 * paged search results, paged stock levels, scaled main-photo thumbnails, and a per-user change
 * queue in ms_ZmianyDlaMobilnego used for synchronization. Search and stock methods keep their
 * full result table in instance fields, and GetMoreTowar and GetMoreStany cut pages from it, so a
 * search or StanyTowarow call must come before paging; ZwrocIdyTowarow likewise fills idy before
 * ZwrocPorcjeIdow is used. Every query goes through dba.ca against the database named by
 * dba.podmiot, and stock figures are for the warehouse dba.magazynId. In the sync flow, Oznacz*
 * rebuilds the user's queue rows, Liczba* clears their fetched flag and counts them,
 * Zwroc*DoAktualizacji takes one unfetched row and marks it fetched, and PotwierdzAktualizacje
 * deletes it once the client confirms.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Text;
using SubiektGTDatabase;
using Obiekty;
using libraryForClientAndServer;
using System.Drawing.Imaging;
using System.Drawing.Drawing2D;

namespace Towary
{
	public class TowaryAPI
	{
		/// <summary>
		/// Supplies the query helper (ca), the database name (podmiot), the warehouse id
		/// (magazynId) and the user id (userIdentId) used in every query here.
		/// </summary>
		SubiektGTDatabase.DatabaseAPI dba;
		/// <summary>
		/// Full result of the last FindTowar or FindTowarInsTYNKT call; each new search disposes
		/// and replaces it, and GetMoreTowar reads pages from it.
		/// </summary>
		DataTable lastFindTowar = null;
		/// <summary>
		/// Page size passed to the last search; GetMoreTowar uses it as the number of rows per
		/// page.
		/// </summary>
		int lastFindTowarRowCount;

		/// <summary>
		/// Rows per page for GetMoreStany; StanyTowarow always sets it to 10.
		/// </summary>
		int lastStanyRowCount;
		DataTable lastStany = null;

		/// <summary>
		/// Product ids loaded by ZwrocIdyTowarow and handed out in blocks of 100 by
		/// ZwrocPorcjeIdow; stays null until the first load.
		/// </summary>
		ArrayList idy;
	

		public TowaryAPI( DatabaseAPI dba )
		{
			this.dba = dba;
		}

		/// <summary>
		/// Doubles every single quote so the value can sit inside a quoted SQL literal, e.g. O'Neil
		/// becomes O''Neil; null stays null. The LIKE wildcards % and _ are left as they are, so
		/// inside a LIKE pattern they still act as wildcards.
		/// </summary>
		private static string EscapeSql(string value)
		{
			return value == null ? null : value.Replace("'", "''");
		}

		#region FindTowar
		/// <summary>
		/// Matches the barcode against the product's main barcode or any extra barcode in
		/// tw_KodKreskowy; a null or DBNull result becomes -1.
		/// </summary>
		public int GetID(string kodKreskowy)
		{
			string kod = EscapeSql(kodKreskowy);
			object wynik = dba.ca.RunSqlQueryScalar("SELECT tw_Id FROM tw__Towar WHERE (tw_PodstKodKresk='" + kod + "') OR (tw_Id IN (SELECT kk_IdTowar FROM tw_KodKreskowy WHERE kk_Kod='" + kod + "'))", dba.podmiot);
			if (wynik == DBNull.Value || wynik == null) return -1;
			return (int)wynik;
		}

		/// <summary>
		/// An unknown barcode yields id -1, which matches no product, so the detail load below
		/// throws.
		/// </summary>
		public Towar ViewTowarDetails(string kodKreskowy)
		{
			return ViewTowarDetails(GetID(kodKreskowy));
		}

		/// <summary>
		/// Builds a full Towar from seven queries run one after another on a single connection and
		/// command; each reader is closed before the command is reused. The order matters: the unit
		/// factor comes from the first query because the stock query divides by it, and the price
		/// level names are read before the prices because they decide which levels are included.
		/// </summary>
		public Towar ViewTowarDetails(int tw_Id)
		{
			Towar towar = new Towar();
			SqlConnection conn = null;
			SqlCommand comm = null;

			SqlDataReader reader = null;
			try
			{
				dba.ca.AcquireConnectionAndCommand(dba.podmiot, out conn, out comm);
                // The CASE yields the sales-unit factor: when tw_JMSprzInna is 1 it takes the
                // factor for the sales unit from tw_JednMiary, otherwise 1. Column 14 is the id of
                // the main photo, or NULL when there is none.
                comm.CommandText = string.Format("SELECT tw_Id, tw_IdGrupa, tw_JednMiarySprz, tw_Nazwa, tw_Opis, tw_IdRabat, tw_Rodzaj, tw_Symbol, tw_IdVatSp, tw_Uwagi, CASE tw_JMSprzInna WHEN 1 THEN (SELECT jm_Przelicznik FROM tw_JednMiary WHERE (jm_IdTowar = tw_Id) AND (jm_IdJednMiary = tw_JednMiarySprz)) ELSE CAST(1 AS Money) END AS jm_Przelicznik, tw_PodstKodKresk AS KodKreskowy, tw__Towar.tw_Zablokowany, tw_PKWiU, (SELECT zd_Id FROM tw_ZdjecieTw WHERE [zd_IdTowar]= {0} AND [zd_Glowne] = 1), [tw_IdOpakowanie], [tw_SprzedazMobilna] FROM tw__Towar WHERE (tw_Id = {0})", tw_Id);
                reader = comm.ExecuteReader(CommandBehavior.SingleRow);

				// An id with no product row ends here; the finally block still closes the reader
				// and releases the connection.
				if (!reader.HasRows) throw new Exception("Brak danych towaru.");
				reader.Read();

				towar.id = (int)reader[0];
				// Only columns 1, 5, 8, 14 and 15 are checked for NULL and mapped to -1; the other
				// columns are cast directly, so a NULL in them throws InvalidCastException. The
				// reader indexes must stay in step with the column order of the SELECT.
				if (reader.IsDBNull(1))  towar.Grupa = -1; else towar.Grupa = (int)reader[1];
				towar.Jednostka = (string)reader[2];
				
				// wyliczanie przelicznika
				towar.JednostkaPrzelicznik = (decimal)reader[10];
				
				towar.KodKreskowy = (string)reader[11];
				towar.Nazwa = (string)reader[3];
				towar.Opis = (string)reader[4];
				if (reader.IsDBNull(5)) towar.RabatDomyslny = -1; else towar.RabatDomyslny = (int)reader[5];
				towar.Rodzaj = (int)reader[6];
				towar.Symbol = (string)reader[7];
				if (reader.IsDBNull(8)) towar.SprzedazVatId = -1; else towar.SprzedazVatId = (int)reader[8];
				towar.Uwagi = (string)reader[9];
				towar.Zablokowany = (bool)reader[12];
				towar.PKWiU = (string)reader[13];
				towar.ZdjecieId = reader.IsDBNull(14) ? -1 : (int)reader[14];
				towar.AsortymentPowiazany = reader.IsDBNull(15) ? -1 : (int)reader[15];
				towar.Mobilny = (bool)reader[16];

				reader.Close(); reader.Dispose();

				// Available quantity is the stock minus the reserved stock, taken only for the
				// configured warehouse.
				StringBuilder sb = new StringBuilder("SELECT (st_Stan - st_StanRez) AS ilDost, st_StanRez AS ilZarez FROM tw_Stan WHERE st_TowId = ");
				sb.Append(tw_Id);
				sb.Append(" AND st_MagId = ");
				sb.Append(dba.magazynId);
				comm.CommandText = sb.ToString();
				
				// With no tw_Stan row for this warehouse, Read returns false and the reader[0]
				// access below throws.
				reader = comm.ExecuteReader(CommandBehavior.SingleRow);
				reader.Read();
				
				// Converts base units to sales units, e.g. 24 pieces with a factor of 12 give 2
				// packs; a factor of 0 throws DivideByZeroException.
				towar.IloscDostepna = (decimal)reader[0] / towar.JednostkaPrzelicznik;
				towar.IloscZarezerwowana = (decimal)reader[1] / towar.JednostkaPrzelicznik;

				reader.Close(); reader.Dispose();

				sb = new StringBuilder("SELECT cht_IdCecha FROM tw_CechaTw WHERE (cht_IdTowar = ");
				sb.Append(tw_Id);
				sb.Append(')');
				comm.CommandText = sb.ToString();
				
				reader = comm.ExecuteReader(CommandBehavior.SingleResult);
				// Feature ids are stored as boxed values, just as the reader returns them.
				towar.Cechy = new ArrayList();
				while (reader.Read())
				{
					towar.Cechy.Add(reader[0]);
				}
				reader.Close(); reader.Dispose();

				// A price level is offered only when tw_Parametr gives it a non-empty name. Those
				// names are global settings, so they come from a single row that is not tied to
				// the product.
				bool[] nazwanyPoziomCen = new bool[10];
				comm.CommandText = "SELECT twp_NazwaCeny1, twp_NazwaCeny2, twp_NazwaCeny3, twp_NazwaCeny4, twp_NazwaCeny5, twp_NazwaCeny6, twp_NazwaCeny7, twp_NazwaCeny8, twp_NazwaCeny9, twp_NazwaCeny10 FROM tw_Parametr";

				reader = comm.ExecuteReader(CommandBehavior.SingleRow);
				reader.Read();

				for (int i = 0; i < 10; i++) nazwanyPoziomCen[i] = ((string)reader[i]).Length > 0;

				
				reader.Close(); reader.Dispose();

				// Columns 0–9 are net prices, 10–19 gross prices and 20–29 profit; the loop below
				// reads only the first 20.
				sb = new StringBuilder("SELECT tc_CenaNetto1, tc_CenaNetto2, tc_CenaNetto3, tc_CenaNetto4, tc_CenaNetto5, tc_CenaNetto6, tc_CenaNetto7, tc_CenaNetto8, tc_CenaNetto9, tc_CenaNetto10, tc_CenaBrutto1, tc_CenaBrutto2, tc_CenaBrutto3, tc_CenaBrutto4, tc_CenaBrutto5, tc_CenaBrutto6, tc_CenaBrutto7, tc_CenaBrutto8, tc_CenaBrutto9, tc_CenaBrutto10, tc_Zysk1, tc_Zysk2, tc_Zysk3, tc_Zysk4, tc_Zysk5, tc_Zysk6, tc_Zysk7, tc_Zysk8, tc_Zysk9, tc_Zysk10 FROM tw_Cena WHERE (tc_IdTowar = ");
				sb.Append(tw_Id);
				sb.Append(')');
				comm.CommandText = sb.ToString();

				reader = comm.ExecuteReader(CommandBehavior.SingleRow);
				reader.Read();
			
				towar.Ceny = new Hashtable();

				// Keys are 1-based level numbers: for i = 2 the key is 3, with net reader[2] and
				// gross reader[12]. If the product has no tw_Cena row, or a price is NULL, the
				// read or the cast throws, and that level is stored as Cena(0, 0).
				for (int i = 0; i < 10; i++)
                    if (nazwanyPoziomCen[i])
                    {
                        try
                        {
                            towar.Ceny.Add((i + 1), new Cena((decimal)reader[i], (decimal)reader[i + 10]));
                        }
                        catch
                        {
                            towar.Ceny.Add((i + 1), new Cena(0, 0));
                        }
                    }
				
				reader.Close(); reader.Dispose();

				// Collects every extra barcode; the main one is already in KodKreskowy.
				sb = new StringBuilder("SELECT kk_Kod FROM tw_KodKreskowy WHERE (kk_IdTowar=");
				sb.Append(tw_Id);
				sb.Append(')');
				comm.CommandText = sb.ToString();
	
				reader = comm.ExecuteReader(CommandBehavior.SingleResult);
				towar.KodyKreskowe = new ArrayList();
				while (reader.Read())
				{
					towar.KodyKreskowe.Add((string)reader[0]);
				}
				reader.Close(); reader.Dispose();

				// Reads the product's value in flag group 19 together with the flag's number and
				// text; only the first row is used.
				sb = new StringBuilder("SELECT [flw_IdObiektu],[flw_IdFlagi],[flw_Komentarz],[flw_CzasOstatniejZmiany],[flg_Numer],[flg_Text] FROM [fl_Wartosc] LEFT JOIN [fl__Flagi] ON [flw_IdFlagi]=[flg_Id] WHERE [flw_IdGrupyFlag] = 19 and [flw_IdObiektu] = ");
				sb.Append(tw_Id);
				comm.CommandText = sb.ToString();

				reader = comm.ExecuteReader(CommandBehavior.SingleRow);
				if (reader.HasRows)
				{
					reader.Read();
					// A value row without a flag id leaves FlagaWlasna unset, as when no row is
					// found.
					if (reader["flw_IdFlagi"] != DBNull.Value)
					{
						towar.FlagaWlasna = new FlagaWlasna();
						towar.FlagaWlasna.Id = (int)reader["flw_IdFlagi"];
						towar.FlagaWlasna.Ikona = (int)reader["flg_Numer"];
						towar.FlagaWlasna.Komentarz = reader["flw_Komentarz"].ToString();
						towar.FlagaWlasna.Tekst = reader["flg_Text"].ToString();
					}
				}
				
				reader.Close(); reader.Dispose();
			}
			finally
			{
				// Covers exits by exception: any reader still open is closed, and the connection
				// and command are always handed back.
				if (reader != null) { if (!reader.IsClosed) reader.Close(); reader.Dispose(); }
				dba.ca.ReleaseConnectionAndCommand(ref conn, ref comm);
			}

			towar.UpdateTimeStamp = 0L;
			towar.UpdateTimeStampStan = 0L;
			return towar;
		}


		/// <summary>
		/// Scales encoded image bytes to fit inside a width × height box, keeping the aspect ratio,
		/// and re-encodes them in the source format. Returns the original bytes when either size is
		/// -1 or when the image is already smaller than the box in both directions, and returns
		/// null when the bytes cannot be decoded as an image.
		/// </summary>
		private byte[] F_skalujMiniatureByte(byte[] obiekt, int szerokoscMiniatury, int wysokoscMiniatury)
		{
			if (szerokoscMiniatury == -1 || wysokoscMiniatury == -1) return obiekt;
			
			MemoryStream ms = null;
			MemoryStream zrodlo = null;
			Image imgSource = null;
			
			try
			{
				// The image reads from its stream while it lives, so the stream is closed with it.
				zrodlo = new MemoryStream(obiekt, true);
				zrodlo.Seek(0, System.IO.SeekOrigin.Begin);
				imgSource = Image.FromStream(zrodlo);
			}
			catch(Exception)
			{
				if (zrodlo != null) zrodlo.Close();
				return null;
			}
			int width = imgSource.Width;
			int height = imgSource.Height;
				 
			// Both sides must be strictly smaller to skip scaling; an image equal to the box in
			// one dimension is still redrawn.
			if (width < szerokoscMiniatury && height < wysokoscMiniatury) { imgSource.Dispose(); zrodlo.Close(); return obiekt; }
            
			// Compute best fitting size:
			int newWidth;
			int newHeight;
  
			if (wysokoscMiniatury > height && szerokoscMiniatury > width)
			{
				newWidth = width;
				newHeight = height;
			}
			else if ( (double)wysokoscMiniatury / szerokoscMiniatury > (double)height / width )
			{
				newWidth = szerokoscMiniatury;
				newHeight = (int)(((double)newWidth / width) * height);
			}
			else
			{
				newHeight = wysokoscMiniatury;
				newWidth = (int)(((double)newHeight / height) * width);
			}
  
			int sourceWidth = imgSource.Width;
			int sourceHeight = imgSource.Height;

			int sourceX = 0;
			int sourceY = 0;    
			int destX = 0;
			int destY = 0;
    
			float nPercent = 0;
			float nPercentW = 0;
			float nPercentH = 0;
    		
			// The bitmap already has the fitted size, so both ratios are nearly equal. destX or
			// destY only takes up the rounding left by the int casts, centring the drawing; e.g.
			// 400×200 into 100×50 gives 0.25 both ways and destY = (50 − 200·0.25)/2 = 0.
			nPercentW = ((float)newWidth / sourceWidth);
			nPercentH = ((float)newHeight / sourceHeight);
    
			if (nPercentH < nPercentW)
			{
				nPercent = nPercentH;
				destX = System.Convert.ToInt16((newWidth - (sourceWidth * nPercent)) / 2);
			}
			else
			{
				nPercent = nPercentW;
				destY = System.Convert.ToInt16((newHeight - (sourceHeight * nPercent)) / 2);
			}

			int destWidth = (int)(sourceWidth * nPercent);
			int destHeight = (int)(sourceHeight * nPercent);

			Bitmap bmPhoto = new Bitmap(newWidth, newHeight,PixelFormat.Format24bppRgb);
			bmPhoto.SetResolution(imgSource.HorizontalResolution, imgSource.VerticalResolution);

			Graphics grPhoto = Graphics.FromImage(bmPhoto);
			grPhoto.Clear(Color.Transparent);
			grPhoto.InterpolationMode = InterpolationMode.HighQualityBicubic;
			
			grPhoto.DrawImage(imgSource,
				new Rectangle(destX,destY,destWidth,destHeight),
				new Rectangle(sourceX,sourceY,sourceWidth,sourceHeight),
				GraphicsUnit.Pixel);

			try 
			{ 
				ms = new MemoryStream();
				// Saving with the source RawFormat keeps the same encoding as the input, so a JPEG
				// stays a JPEG.
				bmPhoto.Save(ms, imgSource.RawFormat);
				return ms.ToArray();
				 
			} 
			catch (Exception) 
			{ 

				throw; 
			} 
			finally
			{
				// The array from ToArray is an independent copy, so disposing the streams here
				// does not affect the returned bytes.
				if (grPhoto != null) grPhoto.Dispose();
				if (imgSource != null) imgSource.Dispose();
				zrodlo.Close();
				if (bmPhoto != null) bmPhoto.Dispose();
				if (ms != null) { ms.Dispose(); ms.Close(); }
			}
		}
		#endregion

		/// <summary>
		/// Returns 0-based block nrPorcji of up to 100 ids from idy. With 250 ids, block 2 gives
		/// start 200, lastIndex min(299, 249) = 249 and length 50. Returns an empty list when idy
		/// has not been loaded or the block starts past the end.
		/// </summary>
		public ArrayList ZwrocPorcjeIdow(int nrPorcji)
		{
			if (idy == null) return new ArrayList();
			int start = nrPorcji*100;
			if (start >= idy.Count) return new ArrayList();

			int lastIndex = Math.Min(start + 99, idy.Count - 1);
			int dlugosc = lastIndex - start + 1;
			
			int[] porcja = new int[dlugosc];

			// The elements are boxed ints, so ArrayList.CopyTo can unbox them into the int array.
			idy.CopyTo(start, porcja, 0, dlugosc);
			return new ArrayList(porcja);
		}

        /// <summary>
        /// Loads the ids of products that are enabled for mobile sale and not blocked into idy, and
        /// returns [count, number of 100-id blocks]; e.g. 250 ids give [250, 3].
        /// </summary>
        public ArrayList ZwrocIdyTowarow()
        {
            DataTable data = dba.ca.RunSqlQuery("select tw_Id FROM tw__Towar WHERE tw_SprzedazMobilna = 1 AND tw_Zablokowany=0", dba.podmiot);

            idy = new ArrayList();
            foreach (DataRow dr in data.Rows)
                idy.Add((int)dr[0]);

            return new ArrayList { idy.Count, (int)Math.Ceiling((double)idy.Count / 100) };
        }

		/// <summary>
		/// Compares the photo id the client already holds with the product's current main photo. No
		/// photo now and -1 held gives koniecZmian; no photo now but one held gives usunieto; a
		/// different id gives zmieniono with the scaled bytes loaded; the same id gives
		/// koniecZmian. Id -1 with empty bytes means there is nothing to send.
		/// </summary>
		public ZmianaZdjecia ZwrocZmianeZdjecia(int tw_Id, int zdjecieId, int szerokosc, int wysokosc)
		{
			SqlConnection conn = null;
			SqlCommand comm = null;
			SqlDataReader reader = null;

			ZmianaZdjecia zmiana = new ZmianaZdjecia();

			try
			{
				dba.ca.AcquireConnectionAndCommand(dba.podmiot, out conn, out comm);

				comm.CommandText = string.Format("SELECT zd_Id FROM tw_ZdjecieTw WHERE [zd_IdTowar]= {0} AND [zd_Glowne] = 1", tw_Id);
				object glowneZdjecieId = comm.ExecuteScalar();

				if (glowneZdjecieId is DBNull || glowneZdjecieId == null)
				{
					if (zdjecieId == -1)
						zmiana.ZmianaZdjeciaEnum = (int)ZmianaZdjeciaEnum.koniecZmian;
					else
						zmiana.ZmianaZdjeciaEnum = (int)ZmianaZdjeciaEnum.usunieto;

					zmiana.Id = -1;
					zmiana.Zdejcie = new byte[0];
				}
				else
				{
					int newThumId = (int)glowneZdjecieId;

					if (zdjecieId != newThumId)
					{
						zmiana.ZmianaZdjeciaEnum = (int)ZmianaZdjeciaEnum.zmieniono;
						zmiana.Id = newThumId;
						zmiana.IdTowaru = tw_Id;
						// Loads the photo on a second connection while this method still holds its
						// own.
						ZwrocZdjecieTowaru(zmiana, szerokosc, wysokosc);
					}
					else
					{
						zmiana.ZmianaZdjeciaEnum = (int)ZmianaZdjeciaEnum.koniecZmian;
						zmiana.Id = -1;
						zmiana.Zdejcie = new byte[0];
					}
				}
			}
			finally
			{
				if (reader != null) { if (!reader.IsClosed) reader.Close(); reader.Dispose(); }
				dba.ca.ReleaseConnectionAndCommand(ref conn, ref comm);
			}

			return zmiana;
		}

		/// <summary>
		/// Fills zmiana with the scaled main photo of zmiana.IdTowaru and that photo's id. When no
		/// row is found or the value is not a byte array (NULL comes back as DBNull), Id becomes -1
		/// and the bytes are empty. An undecodable image leaves Zdejcie null, because the scaler
		/// returns null.
		/// </summary>
		private void ZwrocZdjecieTowaru(ZmianaZdjecia zmiana, int szerokosc, int wysokosc)
		{
			SqlConnection conn = null;
			SqlCommand comm = null;
			SqlDataReader reader = null;

			try
			{
				dba.ca.AcquireConnectionAndCommand(dba.podmiot, out conn, out comm);

				comm.CommandText = string.Format("SELECT zd_Zdjecie AS Zdjecie, zd_Id AS IdZdjecia FROM tw_ZdjecieTw WHERE zd_IdTowar = {0} AND zd_Glowne = 1", zmiana.IdTowaru);
				
				reader = comm.ExecuteReader(CommandBehavior.SingleRow);

				if (reader.Read() && reader["Zdjecie"].GetType() == typeof(byte[]))
				{
					zmiana.Zdejcie = F_skalujMiniatureByte((byte[])reader["Zdjecie"], szerokosc, wysokosc);
					zmiana.Id = (int)reader["IdZdjecia"];
				}
				else
				{
					zmiana.Id = -1;
					zmiana.Zdejcie = new byte[0];
				}
				reader.Close(); reader.Dispose();
			}
			finally
			{
				if (reader != null) { if (!reader.IsClosed) reader.Close(); reader.Dispose(); }
				dba.ca.ReleaseConnectionAndCommand(ref conn, ref comm);
			}
		}

		/// <summary>
		/// Lists the components of a set product, giving symbol, name, quantity and id for each.
		/// Because of the LEFT JOIN, a component with no tw__Towar row comes back with NULL product
		/// columns.
		/// </summary>
		public DataTable ViewKompletDetails(object tw_Id)
		{	
			SqlConnection conn = null;
			SqlCommand comm = null;
			SqlDataReader reader = null;

			try
			{
				dba.ca.AcquireConnectionAndCommand(dba.podmiot, out conn, out comm);

				comm.CommandText = "SELECT tw__Towar.tw_Symbol AS symbol, tw__Towar.tw_Nazwa AS nazwa, tw_Komplet.kpl_Liczba AS ilosc, tw__Towar.tw_Id AS id FROM tw_Komplet LEFT OUTER JOIN tw__Towar ON tw_Komplet.kpl_IdSkladnik = tw__Towar.tw_Id WHERE (tw_Komplet.kpl_IdKomplet = @kplId)";
				// The command comes from a shared helper, so its parameters are cleared both
				// before use and in the finally block; the command is handed back without this
				// parameter.
				comm.Parameters.Clear();
				comm.Parameters.AddWithValue("@kplId", tw_Id);

				reader = comm.ExecuteReader();
				DataTable wynik = new DataTable();
				wynik.Load(reader);
				reader.Close(); reader.Dispose();
				return wynik;
			}
			finally
			{
				if (reader != null) { if (!reader.IsClosed) reader.Close(); reader.Dispose(); }
				if (comm != null) comm.Parameters.Clear();
				dba.ca.ReleaseConnectionAndCommand(ref conn, ref comm);
			}
		}

        /// <summary>
        /// Builds and runs a filtered product search, stores the whole result in lastFindTowar and
        /// returns [row count, page count for rozmiarPorcji]. Each row holds symbol, name,
        /// available and reserved quantity in sales units, id, price at the chosen level, and the
        /// group-19 flag number or -1.
        /// </summary>
        public ArrayList FindTowar(string symbolNazwa, int rodzaj, int grupa, string opis, int rozmiarPorcji, 
                                   bool nieZerowe, int orderBy, int poziomCen, bool brutto)
		{
            StringBuilder sb = new StringBuilder("SELECT Temp1.tw_Symbol AS Symbol, Temp1.tw_Nazwa AS Nazwa, (Temp2.st_Stan - Temp2.st_StanRez) / Temp1.jm_Przelicznik AS IloscDostepna, Temp2.st_StanRez / Temp1.jm_Przelicznik AS IloscZarezerwowana, Temp1.tw_Id AS Id, Temp1.Cena, ISNULL(Temp3.flg_Numer,-1) FROM (SELECT tw_Symbol, tw_Nazwa, tw_Id, tw_Rodzaj, tw_IdGrupa, tw_Opis , CASE tw_JMSprzInna WHEN 1 THEN (SELECT jm_Przelicznik FROM tw_JednMiary WHERE (jm_IdTowar = tw_Id) AND (jm_IdJednMiary = tw_JednMiarySprz)) ELSE CAST(1 AS Money) END AS jm_Przelicznik, ");
            // The price column is chosen by name; e.g. brutto true with poziomCen 3 gives
            // tc_CenaBrutto3, and a level outside 1–10 names a column that does not exist, so the
            // query fails.
            sb.Append(string.Format("tc_Cena{0}{1} AS Cena", brutto ? "Brutto" : "Netto", poziomCen));
            // The filter on Temp2.st_MagId turns the outer join into an inner one, so products
            // with no stock row for this warehouse are dropped.
            sb.Append(" FROM tw__Towar LEFT JOIN tw_Cena ON tc_IdTowar=tw_Id WHERE (tw_SprzedazMobilna = 1 AND tw_Zablokowany=0)) AS Temp1 LEFT OUTER JOIN (SELECT st_Stan, st_StanRez, st_TowId, st_MagId FROM tw_Stan) AS Temp2 ON Temp2.st_TowId = Temp1.tw_Id LEFT JOIN (SELECT [flw_IdObiektu],[flw_IdFlagi],[flg_Numer] FROM [fl_Wartosc] LEFT JOIN [fl__Flagi] ON [flw_IdFlagi]=[flg_Id] WHERE [flw_IdGrupyFlag] = 19) AS Temp3 ON Temp3.flw_IdObiektu = Temp1.tw_Id  WHERE (Temp2.st_MagId = ");
            sb.Append(dba.magazynId);
            sb.Append(')');
			// Text filters are matched as substrings in symbol or name, with quotes escaped first.
			if (symbolNazwa != null && symbolNazwa.Length > 0)
			{
                string szukany = EscapeSql(symbolNazwa);
                sb.Append(" AND ((Temp1.tw_Symbol LIKE '%");
                sb.Append(szukany);
                sb.Append("%') OR (Temp1.tw_Nazwa LIKE '%");
                sb.Append(szukany);
                sb.Append("%'))");
            }
            // rodzaj below 0 applies no type filter. For grupa, -1 means products with no group,
            // below -1 means any group, and 0 or above means that group only.
            if (rodzaj > -1)
            {
                sb.Append(" AND (Temp1.tw_Rodzaj = ");
                sb.Append(rodzaj);
                sb.Append(')');
            }
            if (grupa == -1)
            {
                sb.Append(" AND (Temp1.tw_IdGrupa IS NULL)");
            }
            else if (grupa > -1)
            {
                sb.Append(" AND (Temp1.tw_IdGrupa = ");
                sb.Append(grupa);
                sb.Append(')');
            }
            if (opis != null && opis.Length > 0)
            {
                sb.Append(" AND (Temp1.tw_Opis LIKE '%");
                sb.Append(EscapeSql(opis));
                sb.Append("%')");
            }
            if (nieZerowe)
            {
                sb.Append(" AND ((Temp2.st_Stan - Temp2.st_StanRez) / Temp1.jm_Przelicznik>0)");
            }
            // Any other orderBy value adds no ORDER BY, so the row order, and with it the page
            // contents, is not defined.
            if (orderBy == 0)
                sb.Append(" ORDER BY Symbol, Id");
            else if (orderBy == 1)
                sb.Append(" ORDER BY Nazwa, Id");

            if (lastFindTowar != null) lastFindTowar.Dispose();
			lastFindTowar = dba.ca.RunSqlQuery(sb.ToString(), dba.podmiot);
            lastFindTowarRowCount = rozmiarPorcji;

            ArrayList wynik = new ArrayList();
            wynik.Add(lastFindTowar.Rows.Count);
            // Rounds the page count up, e.g. 25 rows at 10 per page give 3; a page size of 0
            // throws DivideByZeroException.
            if (lastFindTowar.Rows.Count % rozmiarPorcji == 0)
                wynik.Add(lastFindTowar.Rows.Count / rozmiarPorcji);
            else
                wynik.Add(lastFindTowar.Rows.Count / rozmiarPorcji + 1);
            return wynik;
		}

        /// <summary>
        /// Searches the product index table by text and fills lastFindTowar in one of three ways,
        /// chosen from the version values in Global.Parametry. The first branch builds a prefix
        /// LIKE query on xtw_Ewid entries; the other two call spxTwEwid_Select_mobilnySubiekt, and
        /// only the last one passes price parameters. The return value is the same [row count, page
        /// count] pair as FindTowar.
        /// </summary>
        public ArrayList FindTowarInsTYNKT(string searchedString, int rozmiarPorcji, bool nieZerowe, int orderBy, int poziomCen, bool brutto)
		{
			if (libraryForClientAndServer.Global.Parametry.GTVersion1 == 1 && (libraryForClientAndServer.Global.Parametry.GTVersion2 < 2100 || (libraryForClientAndServer.Global.Parametry.GTVersion2 == 2200 && libraryForClientAndServer.Global.Parametry.GTVersion3 == 0) ) )
			{
				// This branch yields no flag column; GetMoreTowar reads only columns 1–3 by index,
				// so it does not need one.
				StringBuilder sb = new StringBuilder("SELECT Symbol, Nazwa, IloscDostepna / jm_PrzelicznikTmp AS IloscDostepna, IloscZarezerwowana / jm_PrzelicznikTmp AS IloscZarezerwowana, Id, Cena FROM (SELECT tw__Towar.tw_Symbol AS Symbol, tw__Towar.tw_Nazwa AS Nazwa, tw_Stan.st_Stan - tw_Stan.st_StanRez AS IloscDostepna, tw_Stan.st_StanRez AS IloscZarezerwowana, tw__Towar.tw_Id AS Id, CASE tw_JMSprzInna WHEN 1 THEN (SELECT jm_Przelicznik FROM tw_JednMiary WHERE (jm_IdTowar = tw_Id) AND (jm_IdJednMiary = tw_JednMiarySprz)) ELSE CAST(1 AS Money) END AS jm_PrzelicznikTmp, "); 
                sb.Append(string.Format("tc_Cena{0}{1} AS Cena", brutto ? "Brutto" : "Netto", poziomCen));
                sb.Append(" FROM tw__Towar LEFT JOIN tw_Cena ON tc_IdTowar=tw_Id LEFT OUTER JOIN tw_Stan ON tw__Towar.tw_Id = tw_Stan.st_TowId WHERE ( tw__Towar.tw_Zablokowany=0 AND tw__Towar.tw_Id IN (SELECT DISTINCT x1.tw_Id FROM tw__Towar AS x1 INNER JOIN xtw_Ewid AS x3 ON x1.tw_Id = x3.twx_IdSource WHERE (x3.twx_Entry LIKE '");
				sb.Append(EscapeSql(searchedString));
				// The warehouse condition is left unclosed on purpose: with nieZerowe the text
				// reads "st_MagId = 5) AND (st_Stan - st_StanRez > 0) AND (tw_SprzedazMobilna =
				// 1)) AS Temp1", and without it the ")" from the next Append closes it.
				sb.Append("%'))) AND (tw_Stan.st_MagId = ");
                sb.Append(dba.magazynId);
                if (nieZerowe)
                {
                    sb.Append(") AND (tw_Stan.st_Stan - tw_Stan.st_StanRez > 0");
				}
				sb.Append(") AND (tw__Towar.tw_SprzedazMobilna = 1)) AS Temp1");

                if (orderBy == 0) sb.Append(" ORDER BY Symbol, Id");
                else if (orderBy == 1) sb.Append(" ORDER BY Nazwa, Id");
                if (lastFindTowar != null) lastFindTowar.Dispose();
                lastFindTowar = dba.ca.RunSqlQuery(sb.ToString(), dba.podmiot);
                lastFindTowarRowCount = rozmiarPorcji;
            }
			else //OD SUBIEKTA 2.1  stan 1/25/2010
			{
				// This procedure call takes no price parameters, so Rankk is dropped and a Cena
				// column is added with 0 in every row. Columns.Add with only a name creates a
				// string column, so the values are stored as text.
				if (libraryForClientAndServer.Global.Parametry.GTVersion1 == 1 && libraryForClientAndServer.Global.Parametry.GTVersion2 < 2400)//standardowa procedura wyszukiwania uzywana dla Subiekta 2.1 w wersji pre Relase SP1
				{
					List<SqlParameter> parametry = new List<SqlParameter>();

					SqlParameter par = new SqlParameter("@search", SqlDbType.NVarChar,100);
					par.Value = searchedString;
					parametry.Add(par);
					
					par = new SqlParameter("@count", SqlDbType.Int);
					par.Value = 10000000;
					parametry.Add(par);

					par = new SqlParameter("@magId", SqlDbType.Int);
					par.Value = dba.magazynId;
					parametry.Add(par);

					par = new SqlParameter("@stzero", SqlDbType.Bit);
					par.Value = !nieZerowe;
					parametry.Add(par);
					
					par = new SqlParameter("@rezerw", SqlDbType.Bit);
					par.Value = 0;
					parametry.Add(par);
					
					par = new SqlParameter("@warand", SqlDbType.Bit);
					par.Value = DBNull.Value;
					parametry.Add(par);
																								
					if (lastFindTowar != null) lastFindTowar.Dispose();
					lastFindTowar = dba.ca.RunStoredProcedure("spxTwEwid_Select_mobilnySubiekt", parametry, dba.podmiot);
					// Columns.Remove throws if the procedure returns no Rankk column.
					lastFindTowar.Columns.Remove("Rankk");
					lastFindTowar.Columns.Add("Cena");
					lastFindTowar.Columns["Cena"].ReadOnly = false;
					foreach (DataRow dr in lastFindTowar.Rows)
					{
						dr["Cena"] = 0;
					}
					lastFindTowarRowCount = rozmiarPorcji;
				}
				else //Subiekt 2.1 wersja release SP1 dodaje paramametry cenBrutto, nrPoziomuCeny na wejscie procedury
				{							
					List<SqlParameter> parametry = new List<SqlParameter>();

					SqlParameter par = new SqlParameter("@search", SqlDbType.NVarChar,100);
					par.Value = searchedString;
					parametry.Add(par);
					
					par = new SqlParameter("@count", SqlDbType.Int);
					par.Value = 10000000;
					parametry.Add(par);

					par = new SqlParameter("@magId", SqlDbType.Int);
                    par.Value = dba.magazynId;
                    parametry.Add(par);

					par = new SqlParameter("@stzero", SqlDbType.Bit);
					par.Value = !nieZerowe;
					parametry.Add(par);
					
					par = new SqlParameter("@rezerw", SqlDbType.Bit);
					par.Value = 0;
					parametry.Add(par);
					
					par = new SqlParameter("@warand", SqlDbType.Bit);
					par.Value = DBNull.Value;
					parametry.Add(par);
					
					// Here the procedure itself supplies Cena for the requested level. Flaga is
					// added with -1 only when missing, so the rows match the shape of FindTowar's
					// output.
					par = new SqlParameter("@poziomCen", SqlDbType.Int);
					par.Value = poziomCen;
					parametry.Add(par);
					
					par = new SqlParameter("@brutto", SqlDbType.Bit);
					par.Value = brutto;
					parametry.Add(par);

                    if (lastFindTowar != null) lastFindTowar.Dispose();
					lastFindTowar = dba.ca.RunStoredProcedure("spxTwEwid_Select_mobilnySubiekt", parametry, dba.podmiot);
					lastFindTowar.Columns.Remove("Rankk");
					if (!lastFindTowar.Columns.Contains("Flaga"))
					{
						lastFindTowar.Columns.Add("Flaga", typeof(int));
						lastFindTowar.Columns["Flaga"].ReadOnly = false;
						foreach (DataRow dr in lastFindTowar.Rows)
						{
							dr["Flaga"] = -1;
						}
					}
					lastFindTowarRowCount = rozmiarPorcji;
				}
			}

            ArrayList wynik = new ArrayList();
            wynik.Add(lastFindTowar.Rows.Count);
            if (lastFindTowar.Rows.Count % rozmiarPorcji == 0)
                wynik.Add(lastFindTowar.Rows.Count / rozmiarPorcji);
            else
                wynik.Add(lastFindTowar.Rows.Count / rozmiarPorcji + 1);
			return wynik;
		}

		/// <summary>
		/// Copies 0-based page numerPorcji into a new table with the same schema. With page size
		/// 10, page 2 covers rows 20–29; the last page is shorter and any page past the end is
		/// empty. A row with a NULL in column 2 or 3 gets its name prefixed with "[BŁĄD]" and both
		/// quantities set to 0, so the copy depends on the column order symbol, name, available,
		/// reserved.
		/// </summary>
		public DataTable GetMoreTowar(int numerPorcji)
		{
			if (lastFindTowar == null) 
				throw new Exception("Nie można pobrać kolejnej porcji wyników, należy powtórzyć wyszukiwanie.");
			DataTable output = lastFindTowar.Clone();

			// One buffer serves every row; Rows.Add copies the values into a new DataRow, so
			// overwriting the buffer afterwards is harmless.
			object[] rowOut = new object[lastFindTowar.Columns.Count];

			int from = lastFindTowarRowCount * numerPorcji;
			int to = from + lastFindTowarRowCount;

			for (int i = from; i < to && i < lastFindTowar.Rows.Count; i++)
			{
				DataRow rowIn = lastFindTowar.Rows[i];
				for (int j = 0; j < lastFindTowar.Columns.Count; j++) rowOut[j] = rowIn[j];

				if (rowOut[2] == DBNull.Value || rowOut[3] == DBNull.Value)
				{
					rowOut[1] = string.Format("[BŁĄD] {0}", rowOut[1]);
					rowOut[2] = 0;
					rowOut[3] = 0;
				}

				output.Rows.Add(rowOut);
			}
			return output;
		}

		/// <summary>
		/// Loads available and reserved quantities in sales units for all mobile, unblocked
		/// products with a stock row in this warehouse, then returns the number of 10-row pages;
		/// e.g. 25 rows give 3.
		/// </summary>
		public int StanyTowarow()
		{
			StringBuilder sb = new StringBuilder("SELECT  Temp1.tw_Id AS Id, (Temp2.st_Stan - Temp2.st_StanRez) / Temp1.jm_Przelicznik AS IloscDostepna, Temp2.st_StanRez / Temp1.jm_Przelicznik AS IloscZarezerwowana FROM (SELECT tw_Id, CASE tw_JMSprzInna WHEN 1 THEN (SELECT jm_Przelicznik FROM tw_JednMiary WHERE (jm_IdTowar = tw_Id) AND (jm_IdJednMiary = tw_JednMiarySprz)) ELSE CAST(1 AS Money) END AS jm_Przelicznik FROM tw__Towar WHERE (tw_SprzedazMobilna = 1 AND tw_Zablokowany=0)) AS Temp1 LEFT OUTER JOIN (SELECT st_Stan, st_StanRez, st_TowId, st_MagId FROM tw_Stan) AS Temp2 ON Temp2.st_TowId = Temp1.tw_Id WHERE (Temp2.st_MagId = "); 
			sb.Append(dba.magazynId);
			sb.Append(')');
			lastStany = dba.ca.RunSqlQuery(sb.ToString(), dba.podmiot);
			lastStanyRowCount = 10;

			int wynik = lastStany.Rows.Count / 10;
			if (lastStany.Rows.Count % 10 != 0) wynik++;

			return wynik;
		}

		/// <summary>
		/// Pages lastStany like GetMoreTowar. If any row has a NULL quantity, the id is added to
		/// the message and an exception is thrown after the loop, so the whole page is lost rather
		/// than returned with zeros.
		/// </summary>
		public DataTable GetMoreStany(int numerPorcji)
		{
			StringBuilder sb = new StringBuilder("Pobieranie stanów zostało przerwane z powodu niepoprawnych wartości dla towarów o id: ");
			bool przerwane = false;
			if (lastStany == null) throw new Exception("Nie można pobrać kolejnej porcji wyników, należy powtórzyć wyszukiwanie.");
			DataTable output = lastStany.Clone();

			object[] rowOut = new object[lastStany.Columns.Count];

			int from = lastStanyRowCount * numerPorcji;
			int to = from + lastStanyRowCount;

			for (int i = from; i < to && i < lastStany.Rows.Count; i++)
			{
				DataRow rowIn = lastStany.Rows[i];
				for (int j = 0; j < lastStany.Columns.Count; j++) rowOut[j] = rowIn[j];

				if (rowOut[1] == DBNull.Value || rowOut[2] == DBNull.Value)
				{
					rowOut[1] = 0;
					rowOut[2] = 0;
					sb.Append(string.Format("{0} ", rowOut[0]));
					przerwane = true;
				}
				output.Rows.Add(rowOut);
			}
			if (przerwane)
				throw new Exception(sb.ToString());
			return output;
		}

		/// <summary>
		/// Returns {available, reserved} in sales units for one product in this warehouse, or {0,
		/// 0} when it has no stock row there. In the format string, {0} is the warehouse and {1}
		/// the product id.
		/// </summary>
		private decimal[] StanTowaru(int id)
		{
			string sql = string.Format("SELECT  (Temp2.st_Stan - Temp2.st_StanRez) / Temp1.jm_Przelicznik AS IloscDostepna, Temp2.st_StanRez / Temp1.jm_Przelicznik AS IloscZarezerwowana FROM (SELECT tw_Id, CASE tw_JMSprzInna WHEN 1 THEN (SELECT jm_Przelicznik FROM tw_JednMiary WHERE (jm_IdTowar = tw_Id) AND (jm_IdJednMiary = tw_JednMiarySprz)) ELSE CAST(1 AS Money) END AS jm_Przelicznik FROM tw__Towar WHERE tw_Id={1}) AS Temp1 LEFT OUTER JOIN (SELECT st_Stan, st_StanRez, st_TowId, st_MagId FROM tw_Stan) AS Temp2 ON Temp2.st_TowId = Temp1.tw_Id WHERE (Temp2.st_MagId = {0})",dba.magazynId, id);
			
			DataTable data = dba.ca.RunSqlQuery(sql, dba.podmiot);

			if (data != null && data.Rows.Count > 0)
			{
				decimal[] wynik = new decimal[2];
				
				wynik[0] = (decimal)data.Rows[0][0];
				wynik[1] = (decimal)data.Rows[0][1];
				return wynik;
			}
			else
			{
				decimal[] wynik = new decimal[2];
				return wynik;
			}
		}

		/// <summary>
		/// Rebuilds the user's type-0 queue: removes all of their rows, then inserts one row for
		/// each mobile, unblocked product with change number 0 and kind 0. Returns true whenever
		/// neither statement throws.
		/// </summary>
		public bool OznaczWszystkieTowaryDoSynchronizacji()
		{
            dba.ca.RunSQL(string.Format("DELETE FROM [ms_ZmianyDlaMobilnego] WHERE [mz_Uzytkownik]={0} AND [mz_TypObiektu]=0", dba.userIdentId), dba.podmiot);
            dba.ca.RunSQL(string.Format("INSERT INTO [ms_ZmianyDlaMobilnego](mz_IdObiektu,mz_TypObiektu,mz_NrZmiany,mz_RodzajZmiany,mz_Uzytkownik) SELECT tw_Id, 0, 0, 0, {0} FROM tw__Towar WHERE tw_SprzedazMobilna=1 and tw_Zablokowany=0", dba.userIdentId), dba.podmiot);
			return true;
		}

		/// <summary>
		/// Clears the fetched flag on all of the user's type-0 rows so the whole queue can be
		/// fetched again, then returns how many there are.
		/// </summary>
		public int LiczbaTowarowDoAktualizacji()
		{
			dba.ca.RunSQL("UPDATE [ms_ZmianyDlaMobilnego] SET [mz_Pobrany]=0 WHERE [mz_TypObiektu]=0 AND [mz_Uzytkownik]=" + dba.userIdentId, dba.podmiot);
			return (int)dba.ca.RunSqlQueryScalar("SELECT COUNT (mz_Id) FROM [ms_ZmianyDlaMobilnego] WHERE [mz_TypObiektu]=0 AND [mz_Uzytkownik]=" + dba.userIdentId, dba.podmiot);
		}

		/// <summary>
		/// Same as the product queue, but with type 2, and only for mobile, unblocked products that
		/// have a main photo.
		/// </summary>
		public bool OznaczWszystkieZdjeciaDoSynchronizacji()
		{
            dba.ca.RunSQL(string.Format("DELETE FROM [ms_ZmianyDlaMobilnego] WHERE [mz_Uzytkownik]={0} AND [mz_TypObiektu]=2", dba.userIdentId), dba.podmiot);
            dba.ca.RunSQL(string.Format("INSERT INTO [ms_ZmianyDlaMobilnego](mz_IdObiektu,mz_TypObiektu,mz_NrZmiany,mz_RodzajZmiany,mz_Uzytkownik) SELECT tw_Id, 2, 0, 0, {0} FROM (SELECT tw_Id FROM tw__Towar WHERE tw_SprzedazMobilna=1 AND tw_Zablokowany=0) A INNER JOIN (SELECT zd_IdTowar FROM tw_ZdjecieTw WHERE zd_Glowne=1) B ON A.tw_Id=B.zd_IdTowar", dba.userIdentId), dba.podmiot);
			return true;
		}

		public int LiczbaZdjecDoAktualizacji()
		{
			dba.ca.RunSQL("UPDATE [ms_ZmianyDlaMobilnego] SET [mz_Pobrany]=0 WHERE [mz_TypObiektu]=2 AND [mz_Uzytkownik]=" + dba.userIdentId, dba.podmiot);
			return (int)dba.ca.RunSqlQueryScalar("SELECT COUNT (mz_Id) FROM [ms_ZmianyDlaMobilnego] WHERE [mz_TypObiektu]=2 AND [mz_Uzytkownik]=" + dba.userIdentId, dba.podmiot);
		}

        /// <summary>
        /// Takes one unfetched type-0 row for the user, optionally limited to one product, and
        /// builds its payload; TOP 1 has no ORDER BY, so which row comes first is not defined. The
        /// row is marked fetched before the payload is built, so a later failure does not offer it
        /// again until LiczbaTowarowDoAktualizacji resets the flags. The row itself stays until
        /// PotwierdzAktualizacje deletes it.
        /// </summary>
        public TowarSyncInfo ZwrocTowarDoAktualizacji(int? twId)
        {
            
			string sql = string.Format("SELECT TOP 1 mz_Id AS Id, mz_IdObiektu AS IdTowaru, mz_NrZmiany AS NrZmiany, mz_RodzajZmiany AS RodzajZmiany FROM [ms_ZmianyDlaMobilnego] WHERE [mz_Pobrany]=0 AND [mz_TypObiektu] =0 AND [mz_Uzytkownik] ={0} {1}", dba.userIdentId, twId.HasValue ? string.Format("AND [mz_IdObiektu]={0}", twId.Value) : string.Empty);

			DataTable dt = dba.ca.RunSqlQuerySingleRowThrow(sql, dba.podmiot);

			if (dt == null || dt.Rows.Count == 0) 
				return new TowarSyncInfo(0, (int)TowarSyncInfo.RodzajZmianyEnum.BrakMoreTowarowDoAktualizacji, null, 0);
			
			int idZmiany = (int)dt.Rows[0]["Id"];
			
			dba.ca.RunSQL("UPDATE ms_ZmianyDlaMobilnego SET [mz_Pobrany]=1 WHERE [mz_Id]=" + idZmiany, dba.podmiot);
			
			int idTowaru = (int)dt.Rows[0]["IdTowaru"];
			// A kind not handled by the switch leaves towarPelny null in the result.
			TowarSyncInfo.RodzajZmianyEnum change = (TowarSyncInfo.RodzajZmianyEnum)dt.Rows[0]["RodzajZmiany"];
            int numer = (int)dt.Rows[0]["NrZmiany"];


            Towar towarPelny = null;
			try
			{
				switch (change)
				{
					case TowarSyncInfo.RodzajZmianyEnum.TowarZmieniony:
						towarPelny = ViewTowarDetails(idTowaru);
						break;
					case TowarSyncInfo.RodzajZmianyEnum.TowarIstniejacyUsuniety:
						towarPelny = new Towar();
						towarPelny.id = idTowaru;
						break;
					case TowarSyncInfo.RodzajZmianyEnum.TowarIstniejacyAktualizacjaStanu:
						towarPelny = new Towar();
						towarPelny.id = idTowaru;
						decimal[] stan = StanTowaru(idTowaru);

						towarPelny.IloscDostepna = stan[0];
						towarPelny.IloscZarezerwowana = stan[1];
						break;
				}
                return new TowarSyncInfo(idZmiany, (int)change, towarPelny, numer);
			}
			catch(Exception ex)
			{
				towarPelny = new Towar();
				towarPelny.id = idTowaru;
                TowarSyncInfo tsi = new TowarSyncInfo(idZmiany, (int)change, towarPelny, numer);
				tsi.Blad = ex.ToString();
                return tsi;
			}
		}

		/// <summary>
		/// Photo counterpart of ZwrocTowarDoAktualizacji, working on type-2 rows. An empty queue
		/// gives koniecZmian; otherwise the row is marked fetched and the result is usunieto when
		/// no photo is found or zmieniono when one is. On an exception, Id is -1, the bytes are
		/// empty, the text goes to Blad, and ZmianaZdjeciaEnum keeps whatever value it had.
		/// </summary>
		public ZmianaZdjecia ZwrocZdjecieDoAktualizacji(int? twId, int szerokosc, int wysokosc)
		{
			ZmianaZdjecia zmiana = new ZmianaZdjecia();
			string sql = string.Format("SELECT TOP 1 mz_Id AS Id, mz_IdObiektu AS IdTowaru, mz_NrZmiany AS NrZmiany, mz_RodzajZmiany AS RodzajZmiany FROM [ms_ZmianyDlaMobilnego] WHERE [mz_Pobrany]=0 AND [mz_TypObiektu] =2 AND [mz_Uzytkownik] ={0} {1}", dba.userIdentId, twId.HasValue ? string.Format("AND [mz_IdObiektu]={0}", twId.Value) : string.Empty);

			DataTable dt = dba.ca.RunSqlQuerySingleRow(sql, dba.podmiot);
			if (dt == null || dt.Rows.Count == 0)
			{
				zmiana.ZmianaZdjeciaEnum = (int)ZmianaZdjeciaEnum.koniecZmian;
			}
			else
			{
				zmiana.IdZmiany = (int)dt.Rows[0]["Id"];
                dba.ca.RunSQL("UPDATE ms_ZmianyDlaMobilnego SET [mz_Pobrany]=1 WHERE [mz_Id]=" + zmiana.IdZmiany, dba.podmiot);
				zmiana.IdTowaru = (int)dt.Rows[0]["IdTowaru"];
				zmiana.NumerZmiany = (int)dt.Rows[0]["NrZmiany"];

				try
				{
					ZwrocZdjecieTowaru(zmiana, szerokosc, wysokosc);

					if (zmiana.Id == -1)
                        zmiana.ZmianaZdjeciaEnum = (int)ZmianaZdjeciaEnum.usunieto;
					else
						zmiana.ZmianaZdjeciaEnum = (int)ZmianaZdjeciaEnum.zmieniono;
				}catch(Exception ex)
				{
					zmiana.Id = -1;
					zmiana.Zdejcie = new byte[0];
					zmiana.Blad = ex.ToString();
				}
			}
        
			return zmiana;
		}

		/// <summary>
		/// Deletes the queue row only when both the id and the change number match, so a row whose
		/// number changed after it was fetched is kept. Returns true whether or not a row was
		/// deleted.
		/// </summary>
		public bool PotwierdzAktualizacje(int idZmiany, int nrZmiany)
		{
			string sql = string.Format("DELETE FROM [ms_ZmianyDlaMobilnego] WHERE [mz_Id]={0} AND [mz_NrZmiany]={1}", idZmiany, nrZmiany);
			dba.ca.RunSQL(sql, dba.podmiot);
			return true;
		}

    }
}

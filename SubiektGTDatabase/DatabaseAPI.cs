namespace SubiektGTDatabase
{
  using SerwerWspolneNamespace;
  using System.Text;
  using System.Data.SqlClient;
  using System.Data;
  using static libraryForClientAndServer.Global;
  using libraryForClientAndServer.serwer;
  using StaleMobilnySubiekt = SerwerWspolneNamespace.StaleMobilnySubiekt;
  using libraryForClientAndServer;
  using System.Runtime.InteropServices;

  public class DatabaseAPI
  {
    public const int BrakValue = -1;
    private bool ciagleOdpalona;
    private InsERT.Subiekt sgt;
    private InsERT.Kontrahenci kontrahenci;
    private InsERT.KontrahenciManager kontrahenciManager;
    private InsERT.SuDokumenty suDokumenty;
    private InsERT.SuDokumentyManager suDokumentyManager;
    private InsERT.FinManager finManager;
    private InsERT.DanePodmiotu danePodmiotu;
    public int idKasy;
    public int userIdentId;
    public int magazynId;
    public string userIdent;
    public string nazwaOperatora;
    public ConnectionAPI ca;
    private bool notDisposed;
    public string podmiot;
    private string server;
    private string subject;
    private string userImie;
    private string userNazwisko;
    private int userId;
    private string userPasswordEncoded;
    private string userPlainPassword;
    private string tablicaTriggerTableName;
    private string tablicaTriggerKeyName;
    private string tablicaTriggerModtimeName;

    /// <summary>
    /// Sesja operatora userId w bazie subject. Wczytuje kase, nazwe i magazyn operatora; przy ciagle
    /// otwiera sesje od razu, raz na cale zycie obiektu.
    /// </summary>
    public DatabaseAPI(string server, string subject, string imie, string nazwisko, int userId, string passEncoded, string plainPass, bool ciagle)
    {
      this.server = server;
      this.subject = subject;
      this.podmiot = subject;
      this.userImie = imie;
      this.userNazwisko = nazwisko;
      this.userId = userId;
      this.userIdentId = userId;
      this.userPasswordEncoded = passEncoded;
      this.userPlainPassword = plainPass;
      this.tablicaTriggerTableName = "ms_ZmianySlownikow";
      this.tablicaTriggerKeyName = "msz_Tablica";
      this.tablicaTriggerModtimeName = "msz_CzasZmiany";
      this.ca = new ConnectionAPI();
      this.notDisposed = true;
      this.UpdateUserInfo();
      this.userIdent = this.nazwaOperatora;
      this.magazynId = this.WczytajMagazyn();
      this.ciagleOdpalona = ciagle;
      if (ciagle)
        this.OdpalSferePrivate();
    }

    /// <summary>
    /// Magazyn operatora (pd_Uzytkownik.uz_IdMagazyn) albo BrakValue, gdy operator go nie ma.
    /// </summary>
    private int WczytajMagazyn()
    {
      SqlConnection connection;
      SqlCommand command;
      this.ca.AcquireConnectionAndCommand(this.podmiot, out connection, out command);
      try
      {
        command.CommandText = "SELECT uz_IdMagazyn FROM pd_Uzytkownik WHERE uz_Id = @uzId";
        command.Parameters.AddWithValue("@uzId", this.userIdentId);
        object value = command.ExecuteScalar();
        return value == null || value is System.DBNull ? BrakValue : (int) value;
      }
      finally
      {
        this.ca.ReleaseConnectionAndCommand(ref connection, ref command);
      }
    }

    public InsERT.Subiekt Sgt
    {
      get
      {
        return this.sgt;
      }
    }

    public InsERT.Kontrahenci Kontrahenci
    {
      get
      {
        return this.kontrahenci;
      }
    }

    public InsERT.KontrahenciManager KontrahenciManager
    {
      get
      {
        return this.kontrahenciManager;
      }
    }

    public InsERT.SuDokumenty SuDokumenty
    {
      get
      {
        return this.suDokumenty;
      }
    }

    public InsERT.SuDokumentyManager SuDokumentyManager
    {
      get
      {
        return this.suDokumentyManager;
      }
    }

    public InsERT.FinManager FinManager
    {
      get
      {
        return this.finManager;
      }
    }

    public InsERT.DanePodmiotu DanePodmiotu
    {
      get
      {
        return this.danePodmiotu;
      }
    }

    /// <summary>
    /// Starts the automation session unless it is flagged to stay running, in which case the
    /// existing session is reused and nothing is reopened.
    /// </summary>
    public void OdpalSfere()
    {
      if (this.ciagleOdpalona)
        return;
      this.OdpalSferePrivate();
    }

    /// <summary>
    /// Opens the session for the product chosen in StaleMobilnySubiekt.Aplikacja and fills only the
    /// object fields that product exposes: the SubiektGT branch sets kontrahenci and suDokumenty,
    /// the Navireo branch sets kontrahenciManager and suDokumentyManager, so callers see null for
    /// the other pair.
    /// </summary>
    private void OdpalSferePrivate()
    {
      switch (StaleMobilnySubiekt.Aplikacja)
      {
        case AplikacjaEnum.SubiektGT:
          InsERT.GT gtApplication = new InsERT.GTClass();
          gtApplication.Produkt = InsERT.ProduktEnum.gtaProduktSubiekt;
          gtApplication.Autentykacja = Parametry.Autentykacja;
          gtApplication.Serwer = this.server;
          gtApplication.Uzytkownik = Parametry.LoginSQL;
          // The SubiektGT login takes the SQL password through Encrypt.encryptRC4, while the
          // Navireo login below receives Parametry.HasloSQL as it is.
          gtApplication.UzytkownikHaslo = Encrypt.encryptRC4(Parametry.HasloSQL);
          gtApplication.Baza = this.subject;
          // The operator is matched by surname followed by first name, but nazwaOperatora is
          // stored in reading order; for first name "Jan" and surname "Nowak" the login uses
          // "Nowak Jan" and the display name is "Jan Nowak". With no first name both hold the
          // surname alone.
          if (this.userImie == null || this.userImie.Length == 0)
          {
            gtApplication.Operator = this.userNazwisko;
            this.nazwaOperatora = this.userNazwisko;
          }
          else
          {
            gtApplication.Operator = this.userNazwisko + ' ' + this.userImie;
            this.nazwaOperatora = this.userImie + ' ' + this.userNazwisko;
          }
          gtApplication.OperatorHaslo = this.userPasswordEncoded;
          // Uruchom returns a plain object, so it is cast to InsERT.Subiekt; every later getter
          // depends on this assignment having succeeded.
          this.sgt = (InsERT.Subiekt) gtApplication.Uruchom(2, 6);
          this.kontrahenci = libraryForClientAndServer.DataBaseAPI.AvoidActivation.getKontrahenci(this.sgt);
          this.suDokumenty = libraryForClientAndServer.DataBaseAPI.AvoidActivation.getSuDokumenty(this.sgt);
          // An ArgumentException from getFinManager is swallowed, so finManager can stay null
          // after a successful start and callers must check it.
          try
          {
            this.finManager = libraryForClientAndServer.DataBaseAPI.AvoidActivation.getFinManager(this.sgt);
          }
          catch (System.ArgumentException)
          {
          }
          this.danePodmiotu = libraryForClientAndServer.DataBaseAPI.AvoidActivation.getDanePodmiotu(this.sgt);
          break;
        case AplikacjaEnum.Navireo:
          InsERT.Navireo navireo = new InsERT.NavireoClass();
          // Navireo logs in with the numeric userId and the plain-text password, whereas SubiektGT
          // uses the operator name and userPasswordEncoded.
          navireo.Zaloguj(this.server, Parametry.Autentykacja, Parametry.LoginSQL, Parametry.HasloSQL, this.subject, Parametry.Rola, Parametry.RolaHaslo, InsERT.AutentykacjaEnum.gtaAutentykacjaMieszana, (object) this.userId, this.userPlainPassword);
          this.sgt = (InsERT.Subiekt) navireo;
          this.kontrahenciManager = this.sgt.KontrahenciManager;
          this.finManager = this.sgt.FinManager;
          this.danePodmiotu = this.sgt.DanePodmiotu;
          this.suDokumentyManager = this.sgt.SuDokumentyManager;
          break;
      }
    }

    /// <summary>
    /// Releases every COM object taken from the session and then ends the session. It does nothing
    /// while the session is flagged to stay running.
    /// </summary>
    public void SferaStop()
    {
      if (this.ciagleOdpalona)
        return;
      // Child objects are released before Zakoncz is called on sgt. The finally block nulls every
      // field even if a release or Zakoncz throws, so a later OdpalSfere always builds a fresh
      // session.
      try
      {
        if (this.kontrahenci != null && System.Runtime.InteropServices.Marshal.IsComObject(this.kontrahenci))
          System.Runtime.InteropServices.Marshal.ReleaseComObject(this.kontrahenci);
        if (this.suDokumenty != null && System.Runtime.InteropServices.Marshal.IsComObject(this.suDokumenty))
          System.Runtime.InteropServices.Marshal.ReleaseComObject(this.suDokumenty);
        if (this.finManager != null && System.Runtime.InteropServices.Marshal.IsComObject(this.finManager))
          System.Runtime.InteropServices.Marshal.ReleaseComObject(this.finManager);
        if (this.danePodmiotu != null && System.Runtime.InteropServices.Marshal.IsComObject(this.danePodmiotu))
          System.Runtime.InteropServices.Marshal.ReleaseComObject(this.danePodmiotu);
        if (this.kontrahenciManager != null && System.Runtime.InteropServices.Marshal.IsComObject(this.kontrahenciManager))
          System.Runtime.InteropServices.Marshal.ReleaseComObject(this.kontrahenciManager);
        if (this.suDokumentyManager != null && System.Runtime.InteropServices.Marshal.IsComObject(this.suDokumentyManager))
          System.Runtime.InteropServices.Marshal.ReleaseComObject(this.suDokumentyManager);
        if (this.sgt != null)
          this.sgt.Zakoncz();
      }
      finally
      {
        this.finManager = null;
        this.danePodmiotu = null;
        this.kontrahenci = null;
        this.kontrahenciManager = null;
        this.suDokumenty = null;
        this.suDokumentyManager = null;
        this.sgt = null;
      }
    }

    /// <summary>
    /// Reloads the cash desk id and display name for userIdentId. It returns false and leaves both
    /// fields unchanged when no matching row exists.
    /// </summary>
    public bool UpdateUserInfo()
    {
      DataTable dataTable = this.ca.RunSqlQuerySingleRow("SELECT uz_IdKasy, uz_Imie, uz_Nazwisko FROM pd_Uzytkownik WHERE uz_Id = " + this.userIdentId, this.podmiot);
      if (dataTable.Rows.Count == 0)
        return false;
      // The cast assumes uz_IdKasy is a non-null int; a DBNull value here throws
      // InvalidCastException.
      this.idKasy = (int) dataTable.Rows[0][0];
      string imie = dataTable.Rows[0][1] as string;
      string nazwisko = dataTable.Rows[0][2] as string;
      // The first name is read with "as string", so a DBNull value becomes null and falls into the
      // surname-only branch, the same rule OdpalSferePrivate uses.
      if (imie == null || imie.Length == 0)
        this.nazwaOperatora = nazwisko;
      else
        this.nazwaOperatora = imie + ' ' + nazwisko;
      dataTable.Dispose();
      return true;
    }

    /// <summary>
    /// Builds a trigger name from its parts, for example ("tw__Towar", "tw_Cena", "UPDATE") gives
    /// "tr_tw__Towar_tw_Cena_UPDATE". The same name is used to check whether the trigger already
    /// exists.
    /// </summary>
    public static string modtimeTriggerName(string sourceTableName, string destTableName, string type)
    {
      StringBuilder stringBuilder = new StringBuilder("tr_");
      stringBuilder.Append(sourceTableName);
      stringBuilder.Append("_");
      stringBuilder.Append(destTableName);
      stringBuilder.Append("_");
      stringBuilder.Append(type);
      return stringBuilder.ToString();
    }

    /// <summary>
    /// The returned name serves as both the modtime table name and its timestamp column name, so
    /// "tw__Towar" gives table tw__Towar_modtime with a column also called tw__Towar_modtime.
    /// </summary>
    public static string modtimeTable(string tableName)
    {
      return tableName + "_modtime";
    }

    /// <summary>
    /// Doubles single quotes so the value can sit inside a '...' SQL literal. Null passes through
    /// unchanged.
    /// </summary>
    private static string escapeSqlLiteral(string value)
    {
      return value == null ? null : value.Replace("'", "''");
    }

    public bool triggerExists(string triggerName)
    {
      StringBuilder stringBuilder = new StringBuilder("SELECT COUNT(*) FROM sysobjects WHERE xtype='TR' AND name='");
      stringBuilder.Append(escapeSqlLiteral(triggerName));
      stringBuilder.Append("'");
      return (int) this.ca.RunSqlQueryScalar(stringBuilder.ToString(), this.podmiot) > 0;
    }

    /// <summary>
    /// Returns without changes when a trigger with this name already exists, so editing the action
    /// of an installed trigger has no effect until that trigger is dropped.
    /// </summary>
    public void createTrigger(string triggerName, string tableName, string type, string action)
    {
      if (this.triggerExists(triggerName))
        return;
      this.ca.RunSQL(string.Format("CREATE TRIGGER {0} ON {1} FOR {2} AS {3} ", triggerName, tableName, type, action), this.podmiot);
    }

    public void CreateTrigger(string triggerName, string sqlCode)
    {
      if (this.triggerExists(triggerName))
        return;
      this.ca.RunSQL(sqlCode, this.podmiot);
    }

    /// <summary>
    /// sourceTable holds the table name first and its int key columns after it. At least one key
    /// column is required, otherwise keyColumns[keyColumns.Length - 1] throws. An existing table is
    /// left untouched.
    /// </summary>
    private void createModtimeTable(string[] sourceTable)
    {
      string modtimeTableName = modtimeTable(sourceTable[0]);
      string[] keyColumns = new string[sourceTable.Length - 1];
      for (int index = 1; index < sourceTable.Length; ++index)
        keyColumns[index - 1] = sourceTable[index];
      string modtimeColumn = modtimeTable(sourceTable[0]);
      if (this.ca.TableExists(modtimeTableName, this.podmiot))
        return;
      // For keys {"a","b"} this builds "(a, b)", the composite primary key of the modtime table.
      StringBuilder primaryKey = new StringBuilder("(");
      for (int index = 0; index < keyColumns.Length - 1; ++index)
      {
        primaryKey.Append(keyColumns[index]);
        primaryKey.Append(", ");
      }
      primaryKey.Append(keyColumns[keyColumns.Length - 1]);
      primaryKey.Append(")");
      StringBuilder createSql = new StringBuilder("CREATE TABLE ");
      createSql.Append(modtimeTableName);
      createSql.Append("(");
      foreach (string column in keyColumns)
      {
        createSql.Append(column);
        createSql.Append(" int NOT NULL, ");
      }
      createSql.Append(modtimeColumn);
      createSql.Append(" datetime NOT NULL DEFAULT getdate(), CONSTRAINT PK");
      createSql.Append(modtimeTableName);
      createSql.Append(" PRIMARY KEY");
      createSql.Append(primaryKey);
      createSql.Append(" )");
      SqlConnection connection;
      SqlCommand command;
      this.ca.AcquireConnectionAndCommand(this.podmiot, out connection, out command);
      // A failed CREATE TABLE is logged, not thrown, so the trigger creation that follows still
      // runs against a table that may be missing.
      try
      {
        command.CommandTimeout = Parametry.SqlCommandTimeout;
        command.CommandText = createSql.ToString();
        command.ExecuteNonQuery();
      }
      catch (System.Exception ex)
      {
        org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.CREATE_DB, "CreateModTimeTable", ex, null);
      }
      finally
      {
        this.ca.ReleaseConnectionAndCommand(ref connection, ref command);
      }
    }

    /// <summary>
    /// The modtime table must exist before the triggers that write into it. The source table first
    /// gets triggers on its own keys, and then each destination table gets triggers that store its
    /// key values in the same modtime table.
    /// </summary>
    public void createModtimeTriggers(string[] sourceTable, string[][] destTableNames)
    {
      this.createModtimeTable(sourceTable);
      this.createUpdateTrigger(sourceTable, sourceTable);
      this.createDeleteTrigger(sourceTable, sourceTable);
      if (destTableNames == null)
        return;
      foreach (string[] destTable in destTableNames)
      {
        this.createUpdateTrigger(sourceTable, destTable);
        this.createDeleteTrigger(sourceTable, destTable);
      }
    }

    /// <summary>
    /// Returns the last change time of one record as DateTime ticks, or 0 when no row exists yet.
    /// The keys are matched by position to sourceTable[1..], so keys must not be longer than the
    /// list of key columns.
    /// </summary>
    public long checkObjectModtime(string[] sourceTable, int[] keys)
    {
      StringBuilder stringBuilder = new StringBuilder("SELECT ");
      stringBuilder.Append(modtimeTable(sourceTable[0]));
      stringBuilder.Append(" FROM ");
      stringBuilder.Append(modtimeTable(sourceTable[0]));
      // "1=1" lets every key condition be appended uniformly with " AND ".
      stringBuilder.Append(" WHERE 1=1");
      for (int index = 0; index < keys.Length; ++index)
      {
        stringBuilder.Append(" AND ");
        stringBuilder.Append(sourceTable[index + 1]);
        stringBuilder.Append("=");
        stringBuilder.Append(keys[index]);
      }
      object value = this.ca.RunSqlQueryScalar(stringBuilder.ToString(), this.podmiot);
      if (value == null)
        return 0;
      return ((System.DateTime) value).Ticks;
    }

    public void createUpdateTrigger(string[] table)
    {
      this.createUpdateTrigger(table, table);
    }

    public void createDeleteTrigger(string[] table)
    {
      this.createDeleteTrigger(table, table);
    }

    /// <summary>
    /// Installs a trigger on destTable[0] that walks the inserted rows with a cursor and, for each
    /// row, inserts or refreshes the matching modtime row. The destination key columns are paired
    /// by position with the source key columns, so both lists need the same length.
    /// </summary>
    private void createUpdateTrigger(string[] sourceTable, string[] destTable)
    {
      if (destTable.Length >= 2 && destTable.Length != 5)
      {
        string type = "UPDATE";
        string triggerName = modtimeTriggerName(sourceTable[0], destTable[0], type);
        string tableName = destTable[0];
        string[] destKeys = new string[destTable.Length - 1];
        for (int index = 1; index < destTable.Length; ++index)
          destKeys[index - 1] = destTable[index];
        string[] sourceKeys = new string[sourceTable.Length - 1];
        for (int index = 1; index < sourceTable.Length; ++index)
          sourceKeys[index - 1] = sourceTable[index];
        string modtimeColumn = modtimeTable(sourceTable[0]);
        string cursorName = "crs_" + triggerName;
        string modtimeTableName = modtimeTable(sourceTable[0]);
        string wherePrefix = "";
        // For source keys {s1,s2} and destination keys {d1,d2} this produces "s1=@d1 AND s2=@d2",
        // using the cursor variables declared below.
        for (int index = 0; index < sourceKeys.Length - 1; ++index)
          wherePrefix = wherePrefix + sourceKeys[index] + "=@" + destKeys[index] + " AND ";
        string whereClause = wherePrefix + sourceKeys[sourceKeys.Length - 1] + "=@" + destKeys[destKeys.Length - 1];
        string fetchPrefix = "FETCH NEXT FROM " + cursorName + " INTO ";
        for (int index = 0; index < destKeys.Length - 1; ++index)
          fetchPrefix = fetchPrefix + "@" + destKeys[index] + ", ";
        string fetchStatement = fetchPrefix + "@" + destKeys[destKeys.Length - 1] +  " ";
        string declarations = "";
        for (int index = 0; index < destKeys.Length; ++index)
          declarations = declarations + "DECLARE @" + destKeys[index] + " int ";
        string cursorDeclaration = declarations + "DECLARE " + cursorName + " CURSOR FOR SELECT ";
        for (int index = 0; index < destKeys.Length - 1; ++index)
          cursorDeclaration = cursorDeclaration + destKeys[index] + ", ";
        // The INSERT lists its values without column names, so it relies on the modtime table's
        // column order: the key columns first, then the timestamp.
        string insertPart = cursorDeclaration + destKeys[destKeys.Length - 1] + " FROM inserted OPEN " + cursorName + " " + fetchStatement + "WHILE @@fetch_status=0 BEGIN  IF ((SELECT COUNT(*) FROM " + modtimeTableName + " WHERE " + whereClause + ")=0)   INSERT INTO " + modtimeTableName + " VALUES (";
        for (int index = 0; index < destKeys.Length; ++index)
          insertPart = insertPart + "@" + destKeys[index] + ", ";
        // The FETCH statement is repeated at the end of the loop body; without it @@fetch_status
        // never changes and the loop does not end. The cursor name includes the trigger name so
        // that cursors from different triggers do not collide.
        string action = insertPart + "getdate())  ELSE   UPDATE " + modtimeTableName + " SET " + modtimeColumn + "=getdate() WHERE " + whereClause + " " + fetchStatement + "END CLOSE " + cursorName + " DEALLOCATE " + cursorName + " ";
        this.createTrigger(triggerName, tableName, type, action);
      }
      else if (destTable.Length == 5)
      {
        this.createUpdateTrigger(sourceTable, new string[2]
        {
          destTable[0],
          destTable[2]
        });
        string type = "UPDATE";
        string triggerName = modtimeTriggerName(sourceTable[0], destTable[3], type);
        string joinTable = destTable[0];
        string joinKeyColumn = destTable[1];
        string joinValueColumn = destTable[2];
        string triggerTable = destTable[3];
        string triggerKeyColumn = destTable[4];
        string sourceKeyColumn = sourceTable[1];
        string modtimeColumn = modtimeTable(sourceTable[0]);
        string cursorName = "crs_" + triggerName;
        string modtimeTableName = modtimeTable(sourceTable[0]);
        // Two-level lookup: each inserted key in triggerTable is followed through joinTable to the
        // source ids in joinValueColumn, and each of those ids is stamped. Only the first source
        // key column is used.
        string action = "DECLARE @id int DECLARE " + cursorName + " CURSOR FOR SELECT " + triggerKeyColumn + " FROM inserted OPEN " + cursorName + " FETCH NEXT FROM " + cursorName + " INTO @id WHILE @@fetch_status=0 BEGIN  DECLARE @id2 int  DECLARE " + cursorName + "2 CURSOR FOR  SELECT " + joinValueColumn + " FROM " + joinTable + " WHERE " + joinKeyColumn + "=@id  OPEN " + cursorName + "2  FETCH NEXT FROM " + cursorName + "2 INTO @id2  WHILE @@fetch_status=0  BEGIN   IF ((SELECT COUNT(" + sourceKeyColumn + ") FROM " + modtimeTableName + " WHERE " + sourceKeyColumn + "=@id2)=0)    INSERT INTO " + modtimeTableName + " VALUES (@id2,getdate())   ELSE    UPDATE " + modtimeTableName + " SET " + modtimeColumn + "=getdate() WHERE " + sourceKeyColumn + "=@id2   FETCH NEXT FROM " + cursorName + "2 INTO @id2  END  CLOSE " + cursorName + "2  DEALLOCATE " + cursorName + "2  FETCH NEXT FROM " + cursorName + " INTO @id END CLOSE " + cursorName + " DEALLOCATE " + cursorName + " ";
        this.createTrigger(triggerName, triggerTable, type, action);
      }
      else
      {
        org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.DBAPI_EXCEPTION, "CreateUpdateTrigger", null, null);
        throw new System.ArgumentException();
      }
    }

    /// <summary>
    /// Mirrors createUpdateTrigger but reads the deleted pseudo-table, so removing a destination
    /// row also refreshes its modtime row. The modtime row is kept, not removed.
    /// </summary>
    private void createDeleteTrigger(string[] sourceTable, string[] destTable)
    {
      if (destTable.Length >= 2 && destTable.Length != 5)
      {
        string type = "DELETE";
        string triggerName = modtimeTriggerName(sourceTable[0], destTable[0], type);
        string tableName = destTable[0];
        string[] destKeys = new string[destTable.Length - 1];
        for (int index = 1; index < destTable.Length; ++index)
          destKeys[index - 1] = destTable[index];
        string[] sourceKeys = new string[sourceTable.Length - 1];
        for (int index = 1; index < sourceTable.Length; ++index)
          sourceKeys[index - 1] = sourceTable[index];
        string modtimeColumn = modtimeTable(sourceTable[0]);
        string cursorName = "crs_" + triggerName;
        string modtimeTableName = modtimeTable(sourceTable[0]);
        string wherePrefix = "";
        for (int index = 0; index < sourceKeys.Length - 1; ++index)
          wherePrefix = wherePrefix + sourceKeys[index] + "=@" + destKeys[index] + " AND ";
        string whereClause = wherePrefix + sourceKeys[sourceKeys.Length - 1] + "=@" + destKeys[destKeys.Length - 1];
        string fetchPrefix = "FETCH NEXT FROM " + cursorName + " INTO ";
        for (int index = 0; index < destKeys.Length - 1; ++index)
          fetchPrefix = fetchPrefix + "@" + destKeys[index] + ", ";
        string fetchStatement = fetchPrefix + "@" + destKeys[destKeys.Length - 1] + " ";
        string declarations = "";
        for (int index = 0; index < destKeys.Length; ++index)
          declarations = declarations + "DECLARE @" + destKeys[index] + " int ";
        string cursorDeclaration = declarations + "DECLARE " + cursorName + " CURSOR FOR SELECT ";
        for (int index = 0; index < destKeys.Length - 1; ++index)
          cursorDeclaration = cursorDeclaration + destKeys[index] + ", ";
        string insertPart = cursorDeclaration + destKeys[destKeys.Length - 1] + " FROM deleted OPEN " + cursorName + " " + fetchStatement + "WHILE @@fetch_status=0 BEGIN  IF ((SELECT COUNT(*) FROM " + modtimeTableName + " WHERE " + whereClause + ")=0)   INSERT INTO " + modtimeTableName + " VALUES (";
        for (int index = 0; index < destKeys.Length; ++index)
          insertPart = insertPart + "@" + destKeys[index] + ", ";
        string action = insertPart + "getdate())  ELSE   UPDATE " + modtimeTableName + " SET " + modtimeColumn + "=getdate() WHERE " + whereClause + " " + fetchStatement + "END CLOSE " + cursorName + " DEALLOCATE " + cursorName + " ";
        this.createTrigger(triggerName, tableName, type, action);
      }
      else if (destTable.Length == 5)
      {
        this.createDeleteTrigger(sourceTable, new string[2]
        {
          destTable[0],
          destTable[2]
        });
        string type = "DELETE";
        string triggerName = modtimeTriggerName(sourceTable[0], destTable[3], type);
        string joinTable = destTable[0];
        string joinKeyColumn = destTable[1];
        string joinValueColumn = destTable[2];
        string triggerTable = destTable[3];
        string triggerKeyColumn = destTable[4];
        string sourceKeyColumn = sourceTable[1];
        string modtimeColumn = modtimeTable(sourceTable[0]);
        string cursorName = "crs_" + triggerName;
        string modtimeTableName = modtimeTable(sourceTable[0]);
        string action = "DECLARE @id int DECLARE " + cursorName + " CURSOR FOR SELECT " + triggerKeyColumn + " FROM deleted OPEN " + cursorName + " FETCH NEXT FROM " + cursorName + " INTO @id WHILE @@fetch_status=0 BEGIN  DECLARE @id2 int  DECLARE " + cursorName + "2 CURSOR FOR  SELECT " + joinValueColumn + " FROM " + joinTable + " WHERE " + joinKeyColumn + "=@id  OPEN " + cursorName + "2  FETCH NEXT FROM " + cursorName + "2 INTO @id2  WHILE @@fetch_status=0  BEGIN   IF ((SELECT COUNT(" + sourceKeyColumn + ") FROM " + modtimeTableName + " WHERE " + sourceKeyColumn + "=@id2)=0)    INSERT INTO " + modtimeTableName + " VALUES (@id2,getdate())   ELSE    UPDATE " + modtimeTableName + " SET " + modtimeColumn + "=getdate() WHERE " + sourceKeyColumn + "=@id2   FETCH NEXT FROM " + cursorName + "2 INTO @id2  END  CLOSE " + cursorName + "2  DEALLOCATE " + cursorName + "2  FETCH NEXT FROM " + cursorName + " INTO @id END CLOSE " + cursorName + " DEALLOCATE " + cursorName + " ";
        this.createTrigger(triggerName, triggerTable, type, action);
      }
      else
      {
        org.fg.sORB.Logger.ErrorMsg(org.fg.sORB.Logger.Tags.DBAPI_EXCEPTION, "CreateDeleteTrigger", null, null);
        throw new System.ArgumentException();
      }
    }

    private string tablicaTriggerName(string tablica)
    {
      return tablica + "_modtime";
    }

    /// <summary>
    /// One shared table keyed by table name (up to 100 characters) holds a change time for each
    /// watched table.
    /// </summary>
    private void createTablicaTriggersTable()
    {
      this.ca.RunSQL(string.Format("CREATE TABLE {0} ({1} varchar(100) PRIMARY KEY, {2} datetime NOT NULL DEFAULT getdate() )", this.tablicaTriggerTableName, this.tablicaTriggerKeyName, this.tablicaTriggerModtimeName), this.podmiot);
    }

    /// <summary>
    /// Returns the last time any row of the table named tablica changed, as ticks, or 0 when no
    /// change has been recorded.
    /// </summary>
    public long checkTablicaModtime(string tablica)
    {
      StringBuilder stringBuilder = new StringBuilder("SELECT ");
      stringBuilder.Append(this.tablicaTriggerModtimeName);
      stringBuilder.Append(" FROM ");
      stringBuilder.Append(this.tablicaTriggerTableName);
      stringBuilder.Append(" WHERE ");
      stringBuilder.Append(this.tablicaTriggerKeyName);
      stringBuilder.Append("='");
      stringBuilder.Append(escapeSqlLiteral(tablica));
      stringBuilder.Append("'");
      object value = this.ca.RunSqlQueryScalar(stringBuilder.ToString(), this.podmiot);
      if (value == null)
        return 0;
      return ((System.DateTime) value).Ticks;
    }

    /// <summary>
    /// The change-record table is created first, because the triggers write into it. Two triggers
    /// are installed: one for UPDATE and INSERT, and one with the suffix "_delete" for DELETE. Each
    /// is skipped if it already exists. They stamp the whole table, not single rows.
    /// </summary>
    public void createTablicaTrigger(string tablica)
    {
      if (!this.ca.TableExists(this.tablicaTriggerTableName, this.podmiot))
        this.createTablicaTriggersTable();
      if (!this.triggerExists(this.tablicaTriggerName(tablica)))
      {
        // tablica is placed both as an identifier and inside '...' literals without escaping, so
        // it must be a plain table name.
        this.ca.RunSQL(string.Format("CREATE TRIGGER {1} ON {0} FOR UPDATE, INSERT AS IF ((SELECT COUNT({3}) FROM {2} WHERE {3}='{0}')=0) INSERT INTO {2} VALUES ('{0}',getdate()) ELSE UPDATE {2} SET {4}=getdate() WHERE {3}='{0}'", tablica, this.tablicaTriggerName(tablica), this.tablicaTriggerTableName, this.tablicaTriggerKeyName, this.tablicaTriggerModtimeName), this.podmiot);
      }
      if (this.triggerExists(this.tablicaTriggerName(tablica) + "_delete"))
        return;
      this.ca.RunSQL(string.Format("CREATE TRIGGER {1} ON {0} FOR DELETE AS IF ((SELECT COUNT({3}) FROM {2} WHERE {3}='{0}')=0) INSERT INTO {2} VALUES ('{0}',getdate()) ELSE UPDATE {2} SET {4}=getdate() WHERE {3}='{0}'", tablica, this.tablicaTriggerName(tablica) + "_delete", this.tablicaTriggerTableName, this.tablicaTriggerKeyName, this.tablicaTriggerModtimeName), this.podmiot);
    }

    /// <summary>
    /// Dispose runs only while notDisposed is true. It ends the session and swallows any error from
    /// Zakoncz. Unlike SferaStop, it does not release the child COM objects.
    /// </summary>
    public void Dispose()
    {
      if (!this.notDisposed)
        return;
      if (this.sgt != null)
      {
        try
        {
          this.sgt.Zakoncz();
        }
        catch (System.Exception)
        {
        }
        finally
        {
          this.sgt = null;
        }
      }
      this.notDisposed = false;
    }

    /// <summary>
    /// The finalizer calls Dispose and suppresses any exception, because an exception thrown on the
    /// finalizer thread would terminate the process.
    /// </summary>
    ~DatabaseAPI()
    {
      try
      {
        this.Dispose();
      }
      catch (System.Exception)
      {
      }
    }
  }
}

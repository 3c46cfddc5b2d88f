namespace libraryForClientAndServer.DataBaseAPI
{
    /// <summary>Obiekty otwartej sesji systemu handlowego, pobierane z obiektu Subiekt.</summary>
    public static class AvoidActivation
    {
        /// <summary>
        /// Each getter only hands back the matching property of the open session passed in. A null
        /// session throws NullReferenceException.
        /// </summary>
        public static InsERT.Kontrahenci getKontrahenci(InsERT.Subiekt sgt)
        {
            return sgt.Kontrahenci;
        }

        public static InsERT.SuDokumenty getSuDokumenty(InsERT.Subiekt sgt)
        {
            return sgt.Dokumenty;
        }

        public static InsERT.FinManager getFinManager(InsERT.Subiekt sgt)
        {
            return sgt.FinManager;
        }

        public static InsERT.DanePodmiotu getDanePodmiotu(InsERT.Subiekt sgt)
        {
            return sgt.DanePodmiotu;
        }
    }
}

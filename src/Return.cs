namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    /// <summary>
    /// Result of an operation; Message stays null when only the success flag is given.
    /// </summary>
    public class Return
    {
        public Return(bool bSuccessful)
        {
            Successful = bSuccessful;
        }

        public Return(bool bSuccessful, string sMessage)
        {
            Successful = bSuccessful;
            Message = sMessage;
        }

        public bool Successful
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Adds a data payload to the result; Message stays null with the (success, data) constructor,
    /// and Data stays default with the (success, message) one.
    /// </summary>
    public class Return<TValue> : Return
    {
        public Return(bool bSuccessful, string sMessage)
            : base(bSuccessful, sMessage)
        {
        }

        public Return(bool bSuccessful, TValue vtData)
            : base(bSuccessful)
        {
            Data = vtData;
        }

        public Return(bool bSuccessful, string sMessage, TValue vtData)
            : base(bSuccessful, sMessage)
        {
            Data = vtData;
        }

        public TValue Data
        {
            get;
            private set;
        }
    }
}

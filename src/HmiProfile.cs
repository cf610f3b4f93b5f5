using ObriRa.DALNOLOR.Lib.SimpacInteractions.Rts;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    /// <summary>
    /// The state that ReadMVs keeps for one named controller variable (measured value id 1000 or
    /// 1001). Response type and variable type start at -1, unknown, so the first pass reads them.
    /// </summary>
    internal class HmiProfile
    {
        public HmiProfile(string name)
        {
            Name = name;
            HmiResponseType = (HmiResponseType)(-1);
            ResponseMessage = string.Empty;
            Typ = (HmiVariableTypeName)(-1);
        }

        public string Name { get; set; }
        public int ErrorCounter { get; set; }
        public HmiResponseType HmiResponseType { get; set; }
        public string ResponseMessage { get; set; }
        public bool ResponseErrorWasLogged { get; set; }
        public HmiVariableTypeName Typ { get; set; }
    }
}

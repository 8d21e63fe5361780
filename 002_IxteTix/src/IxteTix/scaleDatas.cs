namespace IxteTix
{
    /// <summary>
    /// return scale data object from controler
    /// </summary>
    public class scaleDatas
    {
        /// <summary>
        /// NORTATIXClient reuses one instance across reads. If iserr is true or the optional fields
        /// fail to parse, the earlier values remain. Weights are kept as the received text.
        /// </summary>
        public string net;  //net  weight
        public string gross;//Gross weight
        public string tare; //Tare weight
        public string unit; //unit
        public bool isStable;//is echo of scale
        public float precision;
        public float Digitals;
        public double Increment;
        public bool command;
        public bool OVERLOAD;
        public bool UNDERLOAD;
        /// <summary>
        /// The client's current scale at read time, which may differ from the scale requested.
        /// </summary>
        public int scaleno;

        public bool iserr;
        public int counts;
    }
}

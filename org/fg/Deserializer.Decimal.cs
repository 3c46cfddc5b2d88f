using System;

namespace org.fg
{
    public partial class Deserializer
    {
        /// <summary>Odwrotnosc Serializer.writeDecimal: cztery Int32 w kolejnosci pamieci System.Decimal.</summary>
        public unsafe decimal readDecimal()
        {
            decimal dec = 0m;
            int* dl = (int*)&dec;
            for (int i = 0; i < 4; i++)
                dl[i] = readInt32();
            return dec;
        }
    }
}

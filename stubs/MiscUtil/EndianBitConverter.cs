// Stand-in for MiscUtil (Jon Skeet): the byte order that the endian reader and writer use.
namespace MiscUtil.Conversion
{
    public class EndianBitConverter
    {
        public static readonly EndianBitConverter Big = new EndianBitConverter(true);
        public static readonly EndianBitConverter Little = new EndianBitConverter(false);

        public bool IsBigEndian { get; private set; }

        private EndianBitConverter(bool bigEndian)
        {
            IsBigEndian = bigEndian;
        }
    }
}

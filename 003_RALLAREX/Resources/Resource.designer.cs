// Android resource ids of the files under Resources/ (only the ids the code uses).
namespace RALLAREX.OBRORO
{
    public partial class Resource
    {
        public partial class Color
        {
            public const int pink = 0x7f050000;
        }

        public partial class Layout
        {
            public const int rgtab_layout = 0x7f0b0000;
            public const int rgtoolbar = 0x7f0b0001;
        }

        public partial class Mipmap
        {
            public const int ic_launcher_round = 0x7f0d0000;
        }

        public partial class String
        {
            public const int action_channel_name = 0x7f100000;
            public const int notification = 0x7f100001;
        }
    }
}

namespace TalvaTo.App.Crypt
{
    public static class EncrypterDecrypter
    {
        static byte[] key = new byte[64]; // KEY_PLACEHOLDER

        public static byte EncryptByteShort(byte source)
        {
            for (int i = 0; i < 16; i++)
            {
                source ^= key[i];
            }

            source = RotateLeft(source, 3);

            source ^= 0x55;

            return source;
        }

        public static byte EncryptByte(byte source)
        {
            for (int i = 0; i < key.Length; i++)
            {
                source ^= key[i];
            }

            source = RotateLeft(source, 3);

            source ^= 0x55;

            return source;
        }

        public static byte DecryptByteShort(byte source)
        {
            source ^= 0x55;

            source = RotateRight(source, 3);

            for (int i = 0; i < 16; i++)
            {
                source ^= key[i];
            }

            return source;
        }

        public static byte DecryptByte(byte source)
        {
            source ^= 0x55;

            source = RotateRight(source, 3);

            for (int i = 0; i < key.Length; i++)
            {
                source ^= key[i];
            }

            return source;
        }

        public static byte RotateLeft(this byte value, int count)
        {
            byte s = value;
            return (byte)((s << count) | (s >> (8 - count)));
        }

        public static byte RotateRight(this byte value, int count)
        {
            return (byte)((value >> count) | (value << (8 - count)));
        }
    }
}

// Stand-in for the streaming SIC cipher the SDK expects (DenyUrlDecryptionHelper); the served
// Portable.BouncyCastle has only the block-wise SicBlockCipher.
namespace Org.BouncyCastle.Crypto.Modes
{
    /// <summary>
    /// SIC (counter) mode used as a stream cipher: each keystream block is the wrapped SIC cipher
    /// applied to a zero block, XORed with the input byte by byte, so any length, including a
    /// last block shorter than the block size, goes through. Encryption and decryption are the
    /// same operation.
    /// </summary>
    public class StreamingSicBlockCipher
    {
        readonly IBlockCipher cipher;
        readonly int blockSize;
        readonly byte[] zeroBlock;
        readonly byte[] keyStream;
        int keyStreamUsed;

        public StreamingSicBlockCipher(IBlockCipher cipher)
        {
            this.cipher = cipher;
            blockSize = cipher.GetBlockSize();
            zeroBlock = new byte[blockSize];
            keyStream = new byte[blockSize];
            keyStreamUsed = blockSize;
        }

        public void Init(bool forEncryption, ICipherParameters parameters)
        {
            cipher.Init(forEncryption, parameters);
            keyStreamUsed = blockSize;
        }

        /// <summary>
        /// Back to the start of the keystream (the counter returns to the IV).
        /// </summary>
        public void Reset()
        {
            cipher.Reset();
            keyStreamUsed = blockSize;
        }

        public int GetOutputSize(int length)
        {
            return length;
        }

        public int ProcessBytes(byte[] input, byte[] output, int outOff)
        {
            if (outOff < 0 || output.Length - outOff < input.Length)
                throw new OutputLengthException("output buffer too short");
            for (int i = 0; i < input.Length; i++)
            {
                if (keyStreamUsed == blockSize)
                {
                    cipher.ProcessBlock(zeroBlock, 0, keyStream, 0);
                    keyStreamUsed = 0;
                }
                output[outOff + i] = (byte)(input[i] ^ keyStream[keyStreamUsed++]);
            }
            return input.Length;
        }

        /// <summary>
        /// Nothing is held back, so nothing is written; the cipher is reset for the next message.
        /// </summary>
        public int DoFinal(byte[] output, int outOff)
        {
            Reset();
            return 0;
        }
    }
}

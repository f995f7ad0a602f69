/*
 * Writes the bytes of a buffer to a stream reordered: the buffer is split in two recursively, the
 * second part is written before the first, and the recursion goes at most Level (19) levels deep.
 * Decode undoes Encode by splitting at the rounded-up half instead of the rounded-down one. Traced
 * for the five bytes abcde, Encode splits them 2+3 and writes decba. Decode of decba splits 3+2
 * and writes abcde.
 */
using System.IO;

namespace ContentModel
{
	public class ContentEncryptionHelper
	{
	    const int   	Level	= 19;

		public static void Encode(byte[] content, Stream stream)
		{
			SwapParts(content, stream, 0, GetFirstPartLength(content.Length, true), GetFirstPartLength(content.Length, true), content.Length-GetFirstPartLength(content.Length, true), Level, true);
		}

		public static void Decode(byte[] content, Stream stream)
		{
			SwapParts(content, stream, 0, GetFirstPartLength(content.Length, false), GetFirstPartLength(content.Length, false), content.Length-GetFirstPartLength(content.Length, false), Level, false);
		}
		
		private static void SwapParts(byte[] content, Stream stream, int firstOffset, int firstLength, int secondOffset, int secondLength, int level, bool isEncode)
		{
			// Recursion stops at a one-byte part or when the level count runs out, and the two
			// parts are then written in swapped order.
			if(firstLength == 1 || secondLength == 1 || level <= 0)
			{
				stream.Write(content, secondOffset, secondLength);
				stream.Write(content, firstOffset, firstLength);
				return;
			}

			SwapParts(content, stream, secondOffset, GetFirstPartLength(secondLength, isEncode), secondOffset+GetFirstPartLength(secondLength, isEncode), secondLength-GetFirstPartLength(secondLength, isEncode), level-1, isEncode);
			SwapParts(content, stream, firstOffset, GetFirstPartLength(firstLength, isEncode), firstOffset+GetFirstPartLength(firstLength, isEncode),firstLength-GetFirstPartLength(firstLength, isEncode), level-1, isEncode);
		}

		private static int GetFirstPartLength(int length, bool isEncode)
		{
			if(!isEncode)
				return (length + 1)/2;
			return length/2;
		}
	}
}

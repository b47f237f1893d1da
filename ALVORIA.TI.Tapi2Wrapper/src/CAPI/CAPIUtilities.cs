using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Globalization;						// Use for enum UnicodeCategory

namespace ALVORIA.TI.Tapi2Wrapper.CAPI
{
	/// <summary>
	/// Describe the functions/methods/procs of CAPIUtilities.
	/// </summary>
	public class CAPIUtilities
	{
		#region Constructors

		public CAPIUtilities()
		{}

		#endregion

		#region Public Interface

			// Takes an object/struct and serializes it into a byte array
			// representation.
			[SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)] 
			public static byte[] RawSerialize( Object anything)
			{
				// Marshal.SizeOf throws for a type with no marshalling layout, such as a plain
				// class with no StructLayout.
				int rawSize = Marshal.SizeOf(anything);
				IntPtr buffer = Marshal.AllocHGlobal(rawSize);
				Marshal.StructureToPtr(anything, buffer, false);
				byte[] rawDatas = new byte[rawSize];
				Marshal.Copy(buffer, rawDatas, 0, rawSize);
				Marshal.FreeHGlobal(buffer);

				return rawDatas;
			}

			[SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
			public static byte[] RawSerialize( Object anything , int numBytes)
			{
				// The allocation is numBytes, while StructureToPtr writes the full marshalled size
				// of anything. numBytes must therefore be at least Marshal.SizeOf(anything).
				IntPtr buffer = Marshal.AllocHGlobal(numBytes);
				Marshal.StructureToPtr(anything, buffer, false);
				byte[] rawDatas = new byte[numBytes];
				Marshal.Copy(buffer, rawDatas, 0, numBytes);
				Marshal.FreeHGlobal(buffer);

				return rawDatas;
			}

			// Returns the size of the object/struct in bytes using
			// the interop services built in (Marshal) marshalling.
			[SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)]
			public static uint GetSize(Object anything)
			{
				return (uint) Marshal.SizeOf(anything);
			}

			// Copies 'len' elements from arr, starting at 'start' into another byte[]
			// the new byte[] is the return value.
			[SecurityPermission(SecurityAction.Demand, UnmanagedCode=true)] 
			public static byte[] SubArray(byte[] arr , int start ,int len)
			{

				// Puke the byte array into a memory location.
				IntPtr tmpMem = Marshal.AllocHGlobal(len);
				// It throws when start plus len goes past the end of arr.
				Marshal.Copy(arr, start, tmpMem, len);

				// Puke the mem location into the new byte array.
				byte[] retByteArray  = new byte[ len ];
				Marshal.Copy(tmpMem , retByteArray , 0 , len);
				Marshal.FreeHGlobal(tmpMem);
				return retByteArray;

			}

			// Array, offset, length, decoder.
			public static string StringFromByteArray(byte[] arr , int offset , int len , Decoder dec)
			{
				// Empty input and a missing decoder both return null rather than an empty string.
				if ( (len == 0) || (arr.Length == 0))
					return null;

				if ( dec == null )
					return null;

				System.Text.StringBuilder str = new System.Text.StringBuilder( len );

				// The character count can differ from the byte count. For example, 10 bytes of
				// UTF-16 decode to 5 chars.
				int numChars = dec.GetCharCount(arr , offset ,len );
				// There is no guarantee that len == numchars
				char[] chars = new char[ numChars ];
				dec.GetChars(arr , offset , len , chars , 0);

				for(int i = 0 ; i < numChars ; i++)
				{
					char c = chars[i];
					// Need a check for a control char. control chars sometimes 
					// get jacked into the byte[] and we need to remove them for 
					// proper representation in the client.
					if(!(char.GetUnicodeCategory(c) == UnicodeCategory.Control))
						str.Append(c.ToString());
					else
						return str.ToString(); // We just want the piece up the ^c otherwise we end up with jibberish.
				}

				return str.ToString();
			}
			
			// This function goes against nearly every design principle in the book.
			// Why does this function exist?  
			// This should only need to be used for debugging scenarios where I need to check
			// the status of the byte array before it is converted.
			//
			// *** USE WITH CAUTION AND NEVER IN PRODUCTION CODE.
			public static string GetByteArrayToString(byte[] arr)
			{
				int size = arr.Length;

				System.Text.StringBuilder sb = new StringBuilder(size);
				for(int i = 0 ; i < size ; i++)
				{
					// Each byte maps straight to the char of the same code, 0 to 255, with no
					// decoding.
					sb.Append(Convert.ToChar(arr[i]));
				}

				return sb.ToString();
			}
		
		#endregion

	}
}// end namespace ALVORIA.TI.Tapi2Wrapper.CAPI

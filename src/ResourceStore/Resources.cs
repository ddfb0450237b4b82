/*
 * Loads an embedded string table once and serves strings from it by byte offset. The
 * ResourceStrings static constructor opens a manifest resource of the executing assembly.
 * ResourceDecryptor turns that stream into a byte array: it skips a header, then, according to a
 * flags byte, DES-decrypts and Deflate-decompresses the payload, reusing shared static buffers
 * under a lock. GetString reads a variable-length length prefix at an offset and decodes the bytes
 * after it as UTF-16, which is how the window code gets its message texts, captions and endpoint
 * lists.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Resources;
using System.Globalization;
using System.Text;
using System.Reflection;

namespace ResourceStore
{
    internal class ResourceStrings
    {
        /// <summary>
        /// Filled once by the static constructor; every GetString offset indexes into it.
        /// </summary>
        internal static readonly byte[] resourceData;
        static ResourceStrings()
        {
            if(resourceData==null)
            {
                string resourceName = "T0VDbGFzc2ljTWlncmF0b3Ik";
                // The resource name is stored as Base64 and decoded as UTF-8 before the lookup.
                byte[] nameBytes = Convert.FromBase64String(resourceName);
                resourceName=System.Text.Encoding.UTF8.GetString(nameBytes,0,nameBytes.Length);
                // GetManifestResourceStream returns null when no resource has that name; the reads
                // in DecryptAndInflate then throw, the type fails to initialise and every
                // GetString call throws.
                System.IO.Stream stream= System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName);
                resourceData=ResourceDecryptor.ReadResourceBlob(97L,stream);
            }
        }
        
        
        /// <summary>
        /// The top two bits of the first byte pick the prefix size. Example: 0x05 gives length 5 in
        /// one byte; 0x81 0x20 gives (0x01&lt;&lt;8)|0x20 = 288 in two bytes; with both top bits
        /// set, four bytes give a 30-bit length. The length counts bytes, so 10 bytes decode to 5
        /// UTF-16 characters.
        /// </summary>
        internal static string GetString(int offset)
        {
            int length=0;
            if((resourceData[offset]&0x80)==0)
            {
                length=resourceData[offset];
                offset++;
            }
            else if((resourceData[offset]&0x40)==0)
            {
                // The mask drops the top bit, leaving a 14-bit length of at most 16383.
                length=((resourceData[offset]&(~0x80))<<8);
                length|=resourceData[offset+1];
                offset+=2;
            }
            else
            {
              // The mask drops both top bits, and the remaining 6 bits are the most significant
              // bits of the 30-bit length.
              length=((resourceData[offset]&(~0xC0))<<24);
              length|=resourceData[offset+1]<<16;
              length|=resourceData[offset+2]<<8;
              length|=resourceData[offset+3];
              offset+=4;
            }
            // A zero length returns the empty string without decoding anything.
            if(length<1) return string.Empty;
            string text=System.Text.Encoding.Unicode.GetString(resourceData,offset,length);
            // Interning makes repeated lookups of the same text share one string instance.
            return string.Intern(text);
        }
    }
    
    /// <summary>
    /// Serialises decoding through syncRoot, because the decrypt and inflate buffers are static and
    /// shared by every call.
    /// </summary>
    internal class ResourceDecryptor
    {
        //# provide mutual exclusion when returning cached streams
		private static readonly object syncRoot;
		
		//# initial capacity of the decryption buffer
		private static readonly int decryptBufferCapacity = Int32.MaxValue;
		
		//# initial capacity of the decompression buffer
		private static readonly int inflateBufferCapacity = Int32.MinValue;
		
		//# buffer that receives the decrypted resource content
		private static MemoryStream decryptBuffer = null;
		
		//# buffer that receives the decompressed resource content
		private static MemoryStream inflateBuffer = null;
		
		private static readonly byte unusedDependency;
        
        /// <summary>
        /// syncRoot is readonly and has no initializer, so it must be assigned here; both buffers
        /// start as empty MemoryStreams that grow as they are written.
        /// </summary>
        static ResourceDecryptor()
        {
            decryptBuffer=null;
			inflateBuffer=null;
			decryptBufferCapacity=Int32.MaxValue;
			inflateBufferCapacity=Int32.MinValue;
			decryptBuffer=new MemoryStream(0);
			inflateBuffer=new MemoryStream(0);
            syncRoot = new object();
        }

        
        /// <summary>
        /// return the short name of the given assembly
        /// </summary>
        /// <param name="obj">assembly to strip to short name</param>
        /// <returns>the assembly's short name</returns>
        private static string GetAssemblyShortName(Assembly obj)
        {
            string assemblyName = obj.FullName;
            // Keeps the text before the first comma of the full name, so "Name, Version=..."
            // becomes "Name"; a name with no comma is returned whole.
            int commaPos = assemblyName.IndexOf(',');
            if (commaPos >= 0) assemblyName = assemblyName.Substring(0, commaPos);
            return assemblyName;
        }



        /// <summary>
        /// try to return the public key token for the given assembly
        /// </summary>
        /// <param name="o_currentAssembly">assembly to extract a public key token from</param>
        /// <returns>the assembly's public key token on success, null otherwise</returns>
        private static byte[] GetPublicKeyToken(Assembly o_currentAssembly)
        {
            try
            {
                string asmFullName=o_currentAssembly.FullName;
                // Both casings are tried because IndexOf is case-sensitive here.
                int pktPos=asmFullName.IndexOf("PublicKeyToken=");
                if(pktPos<0)
                {
                  pktPos=asmFullName.IndexOf("publickeytoken=");
                }
                if(pktPos < 0) return null;
                // Skips the 15 characters of "PublicKeyToken=" to reach the token value.
                pktPos+=15;
                // A token written as "null" means the assembly is unsigned, so there are no bytes
                // to return.
                if(asmFullName[pktPos]=='n' || asmFullName[pktPos]=='N') return null;
                // Example: "0011223344556677" parses to one long; GetBytes gives it low byte first
                // on a little-endian machine, and the reversal restores the written order 0x00,
                // 0x11, ..., 0x77.
                string pktAsString=asmFullName.Substring(pktPos,16);
                long pktAsLong=Int64.Parse(pktAsString, System.Globalization.NumberStyles.HexNumber);
                byte[] pktAsByteArray= BitConverter.GetBytes(pktAsLong);
                Array.Reverse(pktAsByteArray);
                return pktAsByteArray;
            }
            catch
            {
                // Any parse failure, such as fewer than 16 characters remaining, yields null.
                return null;
            }
        }

		internal static byte[] DecryptResource(Stream o_inputStream)
        {
            byte[] data;
			lock(syncRoot)
			{
				// The lock makes concurrent callers take turns on the shared buffers; the first
				// argument is ignored by DecryptAndInflate.
				data=DecryptAndInflate(97L,o_inputStream);
			}
			return data;
        }
        
        internal static byte[] ReadResourceBlob(long dependency, Stream o_inputStream)
        {
            try
            {
                return DecryptResource(o_inputStream);
            }
            catch(System.Security.HostProtectionException)
            {
                // Falls back to calling DecryptAndInflate directly, without the lock; the
                // dependency parameter is not read.
                return DecryptAndInflate(97L,o_inputStream);
            }

        }

		/// <summary>
		/// decrypt and decompress data resource from the provided stream into a byte buffer
		/// </summary>
		/// <param name="dependency">unused</param>
		/// <param name="o_inputStream">input stream pointing to resource stream payload</param>
		/// <returns>decrypted and decompressed resource stream payload in byte buffer</returns>
        internal static byte[] DecryptAndInflate(long dependency, Stream o_inputStream)
        {
            Stream dataStream=o_inputStream;
			MemoryStream memStream=null;
			int i;
			// Skips the first three header bytes; the fourth byte holds the flags.
			for(i=1;i<4;++i)
            {
               o_inputStream.ReadByte();
               
            }
            ushort flags=(ushort)o_inputStream.ReadByte();
            // ReadByte returns -1 at end of stream, which becomes 0xFFFF and inverts to 0, turning
            // every feature off. Example: a stored byte 0xF5 inverts to 0xFF0A, so both bit 0x2
            // (decrypt) and bit 0x8 (inflate) are on.
            flags=(ushort)~flags; //#we want missing flags to mean "feature off"
            if((flags &0x2) !=0)
            {
                // The stream supplies an 8-byte IV and then an 8-byte DES key, in that order.
                DESCryptoServiceProvider des=new DESCryptoServiceProvider();
                byte[] iv=new byte[8];
                o_inputStream.Read(iv,0,8);
                des.IV=iv;
                byte[] keybytes=new byte[8];
                o_inputStream.Read(keybytes,0,8);
                bool allKeyZero=true;
                foreach(byte keybyte in keybytes) if(keybyte!=0) {allKeyZero=false;break;}
                // When the stored key bytes are all zero, the assembly's public key token is used
                // as the key instead.
                if(allKeyZero) keybytes=GetPublicKeyToken(Assembly.GetExecutingAssembly());
                des.Key=keybytes;
                if(decryptBuffer==null) 
                    if(decryptBufferCapacity==int.MaxValue) decryptBuffer.Capacity=(int)o_inputStream.Length; else decryptBuffer.Capacity=decryptBufferCapacity;
                // Rewinds the shared buffer so this call's output is written from its start.
                decryptBuffer.Position=0;
                ICryptoTransform decryptor=des.CreateDecryptor();        
                int blockSize=decryptor.InputBlockSize;
                int outputSize=decryptor.OutputBlockSize;
                byte[] outputBuffer=new byte[decryptor.OutputBlockSize];
                byte[] inputBuffer=new byte[decryptor.InputBlockSize];
                int numdecoded;
                // Decrypts whole blocks while at least one more block follows, leaving the last
                // one for TransformFinalBlock to strip padding. Example: at position 20 with
                // length 44, the loop handles 20 to 28 and 28 to 36, then stops because 36+8 is
                // not less than 44, and the final 8 bytes go to TransformFinalBlock.
                int o_position=(int)o_inputStream.Position;
                while(o_position+blockSize<o_inputStream.Length)
                {
                  o_inputStream.Read(inputBuffer,0,blockSize);  
                  numdecoded=decryptor.TransformBlock(inputBuffer,0,blockSize,outputBuffer,0);
                  decryptBuffer.Write(outputBuffer,0,numdecoded);
                  o_position+=blockSize;
                }
                int numbytesleft=(int)(o_inputStream.Length-o_position);
                o_inputStream.Read(inputBuffer,0,numbytesleft);
                byte[] finalbytes=decryptor.TransformFinalBlock(inputBuffer, 0, numbytesleft);
                decryptBuffer.Write(finalbytes,0,finalbytes.Length);
                // The decrypted output, rewound, becomes the input for the inflate step.
                dataStream=decryptBuffer;
                dataStream.Position=0;
				memStream=decryptBuffer;
            }
            if((flags & 0x8) !=0)
            {
				if(inflateBuffer==null) 
					if(inflateBufferCapacity==Int32.MinValue) inflateBuffer.Capacity=(int)dataStream.Length*2; else inflateBuffer.Capacity=inflateBufferCapacity;
				inflateBuffer.Position=0;
                // Decompresses either the decrypted buffer or, when decryption is off, the raw
                // input from its current position.
                DeflateStream decompressionStream=new DeflateStream(dataStream,CompressionMode.Decompress);
                int read=1000;
                byte[]buffer=new byte[read];
                int realRead;
                // Reads in 1000-byte chunks and stops after the first read that returns fewer than
                // 1000 bytes.
                do
                {
                   realRead=decompressionStream.Read(buffer,0,read);
                   if(realRead>0) inflateBuffer.Write(buffer,0,realRead);
                }while(realRead>=read);
				memStream=inflateBuffer;
            }
			
			// memStream points to the output of the last step that ran; when neither flag is set,
			// the bytes after the header are returned unchanged.
			if(memStream!=null) return memStream.ToArray();
			else
			{
                byte[]ret=new byte[o_inputStream.Length-o_inputStream.Position];
                o_inputStream.Read(ret,0,ret.Length);
                return ret;
			}
        }
       
    }
}

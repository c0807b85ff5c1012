/*
 * Exposes a native encryption library to managed code through P/Invoke declarations, each paired
 * with a public static method that forwards its arguments unchanged and returns the native result.
 * Nothing is checked, converted or freed on the managed side. Results come back as unmanaged
 * pointers written through ref IntPtr arguments, with lengths written through ref int for the
 * byte-array calls, and the native bool reports success. The class holds no state, so calls need
 * no particular order.
 */
using System;
using System.Runtime.InteropServices;

namespace JDEncryptUtilWrap {
  public class JDEncryptUtil {
    /// <summary>
    /// Every import names this file, so the runtime loads it on the first call to any extern and
    /// throws DllNotFoundException there if it cannot be found.
    /// </summary>
    private const string dll = "JDEncryptUtil.dll";
    /// <summary>
    /// With no CharSet or calling convention given, String arguments are marshalled with the
    /// default (ANSI on .NET Framework) and the bool return is read as a 4-byte Win32 BOOL.
    /// </summary>
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_EncryptMessage(String sMessage, ref IntPtr pRetEncodedMsg);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_DecryptMessage(String sEncodedMsg, ref IntPtr pRetMessage);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_EncryptMessageWithPassword(String sPassword, String sMessage, ref IntPtr pRetEncodedMsg);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_DecryptMessageWithPassword(String sPassword, String sEncodedMsg, ref IntPtr pRetMessage);
    /// <summary>
    /// This is the only import that takes a pointer back into the native side rather than producing
    /// one.
    /// </summary>
    [DllImport(dll)]
    public static extern void JDEncryptUtil_FreeBuffer(IntPtr pBuffer);
    /// <summary>
    /// These WithUTF8 variants marshal String exactly like the ones above, so any UTF-8 handling
    /// can happen only inside the native code.
    /// </summary>
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_EncryptMessageWithUTF8(String sMessage, ref IntPtr pRetEncodedMsg);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_DecryptMessageWithUTF8(String sEncodedMsg, ref IntPtr pRetMessage);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_EncryptMessageWithPasswordAndUTF8(String sPassword, String sMessage, ref IntPtr pRetEncodedMsg);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_DecryptMessageWithPasswordAndUTF8(String sPassword, String sEncodedMsg, ref IntPtr pRetMessage);
    /// <summary>
    /// Only the int lengths tell the native code how many bytes to use, because a byte[] crosses as
    /// a bare pointer without its own Length. The ref IntPtr and ref int are read back after the
    /// call, so callers see whatever the native side wrote to them.
    /// </summary>
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_AES_Encrypt(byte[] plaintext, int plaintextlength, byte[] password, int passwordlength, ref IntPtr result, ref int ciphertextlength);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_AES_Decrypt(byte[] ciphertext, int ciphertextlength, byte[] password, int passwordlength, ref IntPtr result, ref int plaintextlength);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_AES_EncryptWithUTF8(byte[] plaintext, int plaintextlength, byte[] password, int passwordlength, ref IntPtr result, ref int ciphertextlength);
    [DllImport(dll)]
    public static extern bool JDEncryptUtil_AES_DecryptWithUTF8(byte[] ciphertext, int ciphertextlength, byte[] password, int passwordlength, ref IntPtr result, ref int plaintextlength);

    /// <summary>
    /// Each wrapper passes its ref argument straight through, so the caller's variable receives the
    /// native pointer directly and still owns it afterwards.
    /// </summary>
    public static bool EncryptMessage(String sMessage, ref IntPtr pRetEncodedMsg) {
      return JDEncryptUtil_EncryptMessage(sMessage, ref pRetEncodedMsg);
    }
    public static bool DecryptMessage(String sEncodedMsg, ref IntPtr pRetMessage) {
      return JDEncryptUtil_DecryptMessage(sEncodedMsg, ref pRetMessage);
    }
    public static bool EncryptMessageWithPassword(String sPassword, String sMessage, ref IntPtr pRetEncodedMsg) {
      return JDEncryptUtil_EncryptMessageWithPassword(sPassword, sMessage, ref pRetEncodedMsg);
    }
    public static bool DecryptMessageWithPassword(String sPassword, String sEncodedMsg, ref IntPtr pRetMessage) {
      return JDEncryptUtil_DecryptMessageWithPassword(sPassword, sEncodedMsg, ref pRetMessage);
    }
    /// <summary>
    /// Forwards the pointer without clearing the caller's copy, so the same IntPtr stays in the
    /// caller's variable after the call.
    /// </summary>
    public static void FreeBuffer(IntPtr pBuffer) {
      JDEncryptUtil_FreeBuffer(pBuffer);
    }
    public static bool EncryptMessageWithUTF8(String sMessage, ref IntPtr pRetEncodedMsg) {
      return JDEncryptUtil_EncryptMessageWithUTF8(sMessage, ref pRetEncodedMsg);
    }
    public static bool DecryptMessageWithUTF8(String sEncodedMsg, ref IntPtr pRetMessage) {
      return JDEncryptUtil_DecryptMessageWithUTF8(sEncodedMsg, ref pRetMessage);
    }
    public static bool EncryptMessageWithPasswordAndUTF8(String sPassword, String sMessage, ref IntPtr pRetEncodedMsg) {
      return JDEncryptUtil_EncryptMessageWithPasswordAndUTF8(sPassword, sMessage, ref pRetEncodedMsg);
    }
    public static bool DecryptMessageWithPasswordAndUTF8(String sPassword, String sEncodedMsg, ref IntPtr pRetMessage) {
      return JDEncryptUtil_DecryptMessageWithPasswordAndUTF8(sPassword, sEncodedMsg, ref pRetMessage);
    }
    /// <summary>
    /// Null arrays, negative lengths or lengths larger than the arrays are handed to the native
    /// code exactly as given.
    /// </summary>
    public static bool AES_Encrypt(byte[] plaintext, int plaintextlength, byte[] password, int passwordlength, ref IntPtr result, ref int ciphertextlength) {
      return JDEncryptUtil_AES_Encrypt(plaintext, plaintextlength, password, passwordlength, ref result, ref ciphertextlength);
    }
    public static bool AES_Decrypt(byte[] ciphertext, int ciphertextlength, byte[] password, int passwordlength, ref IntPtr result, ref int plaintextlength) {
      return JDEncryptUtil_AES_Decrypt(ciphertext, ciphertextlength, password, passwordlength, ref result, ref plaintextlength);
    }
    public static bool AES_EncryptWithUTF8(byte[] plaintext, int plaintextlength, byte[] password, int passwordlength, ref IntPtr result, ref int ciphertextlength) {
      return JDEncryptUtil_AES_EncryptWithUTF8(plaintext, plaintextlength, password, passwordlength, ref result, ref ciphertextlength);
    }
    public static bool AES_DecryptWithUTF8(byte[] ciphertext, int ciphertextlength, byte[] password, int passwordlength, ref IntPtr result, ref int plaintextlength) {
      return JDEncryptUtil_AES_DecryptWithUTF8(ciphertext, ciphertextlength, password, passwordlength, ref result, ref plaintextlength);
    }
  }
}

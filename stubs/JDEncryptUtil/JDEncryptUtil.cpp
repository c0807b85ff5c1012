// Stand-in for the native JDEncryptUtil.dll (unpublished), written from its caller JDEncryptUtilWrap/JDEncryptUtilWrap.cs.
// AES-256-GCM from OpenSSL's libcrypto; the key is the SHA-256 of the password (a fixed built-in one for the password-less calls).
// A message comes back as Base64(IV | ciphertext | tag); the AES calls work on bytes. Results are malloc'ed: free them with
// JDEncryptUtil_FreeBuffer. The strings arrive as the platform's multibyte text, which is UTF-8 here, so the *WithUTF8 calls
// encrypt the same bytes as the others.
#include <openssl/evp.h>
#include <openssl/rand.h>
#include <openssl/sha.h>
#include <cstdlib>
#include <cstring>
#include <string>

typedef int BOOL;   // C# bool is marshalled as a 4-byte BOOL

static const int IV_LEN = 12;
static const int TAG_LEN = 16;
static const char* BUILTIN_PASSWORD = "JDEncryptUtil built-in key";

static bool Crypt(bool bEncrypt, const unsigned char* in, int len, const unsigned char* pw, int pwlen, std::string& out)
{
    if (!in || len < 0 || (!bEncrypt && len < IV_LEN + TAG_LEN))
        return false;
    unsigned char key[SHA256_DIGEST_LENGTH];
    SHA256(pw, pwlen, key);
    unsigned char iv[IV_LEN];
    if (bEncrypt)
    {
        if (RAND_bytes(iv, IV_LEN) != 1)
            return false;
    }
    else
    {
        memcpy(iv, in, IV_LEN);
        in += IV_LEN;
        len -= IV_LEN + TAG_LEN;
    }

    EVP_CIPHER_CTX* ctx = EVP_CIPHER_CTX_new();
    std::string buf(len + TAG_LEN, '\0');
    unsigned char* p = (unsigned char*)&buf[0];
    int n = 0, m = 0;
    bool ok = ctx
        && EVP_CipherInit_ex(ctx, EVP_aes_256_gcm(), nullptr, key, iv, bEncrypt ? 1 : 0) == 1
        && EVP_CipherUpdate(ctx, p, &n, in, len) == 1
        && (bEncrypt || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_SET_TAG, TAG_LEN, (void*)(in + len)) == 1)
        && EVP_CipherFinal_ex(ctx, p + n, &m) == 1
        && (!bEncrypt || EVP_CIPHER_CTX_ctrl(ctx, EVP_CTRL_GCM_GET_TAG, TAG_LEN, p + n + m) == 1);
    EVP_CIPHER_CTX_free(ctx);
    if (!ok)
        return false;
    out = bEncrypt ? std::string((char*)iv, IV_LEN) + buf.substr(0, n + m + TAG_LEN) : buf.substr(0, n + m);
    return true;
}

static BOOL Return(const std::string& s, unsigned char** ppResult, int* pLen)
{
    if (!ppResult)
        return 0;
    *ppResult = (unsigned char*)malloc(s.size() + 1);
    memcpy(*ppResult, s.data(), s.size());
    (*ppResult)[s.size()] = '\0';
    if (pLen)
        *pLen = (int)s.size();
    return 1;
}

static BOOL EncryptText(const char* pw, const char* msg, char** ppRet)
{
    std::string cipher;
    if (!pw || !msg || !Crypt(true, (const unsigned char*)msg, (int)strlen(msg), (const unsigned char*)pw, (int)strlen(pw), cipher))
        return 0;
    std::string b64(4 * ((cipher.size() + 2) / 3) + 1, '\0');
    int n = EVP_EncodeBlock((unsigned char*)&b64[0], (const unsigned char*)cipher.data(), (int)cipher.size());
    return Return(b64.substr(0, n), (unsigned char**)ppRet, nullptr);
}

static BOOL DecryptText(const char* pw, const char* enc, char** ppRet)
{
    if (!pw || !enc)
        return 0;
    size_t len = strlen(enc);
    if (len % 4 != 0)
        return 0;
    std::string cipher(len / 4 * 3 + 1, '\0');
    int n = EVP_DecodeBlock((unsigned char*)&cipher[0], (const unsigned char*)enc, (int)len);
    if (n < 0)
        return 0;
    n -= (len > 0 && enc[len - 1] == '=') + (len > 1 && enc[len - 2] == '=');
    std::string plain;
    if (!Crypt(false, (const unsigned char*)cipher.data(), n, (const unsigned char*)pw, (int)strlen(pw), plain))
        return 0;
    return Return(plain, (unsigned char**)ppRet, nullptr);
}

static BOOL CryptBytes(bool bEncrypt, const unsigned char* in, int len, const unsigned char* pw, int pwlen, unsigned char** ppResult, int* pLen)
{
    std::string out;
    if (!pw || pwlen < 0 || !Crypt(bEncrypt, in, len, pw, pwlen, out))
        return 0;
    return Return(out, ppResult, pLen);
}

extern "C"
{
    BOOL JDEncryptUtil_EncryptMessage(const char* msg, char** ppRet) { return EncryptText(BUILTIN_PASSWORD, msg, ppRet); }
    BOOL JDEncryptUtil_DecryptMessage(const char* enc, char** ppRet) { return DecryptText(BUILTIN_PASSWORD, enc, ppRet); }
    BOOL JDEncryptUtil_EncryptMessageWithPassword(const char* pw, const char* msg, char** ppRet) { return EncryptText(pw, msg, ppRet); }
    BOOL JDEncryptUtil_DecryptMessageWithPassword(const char* pw, const char* enc, char** ppRet) { return DecryptText(pw, enc, ppRet); }
    BOOL JDEncryptUtil_EncryptMessageWithUTF8(const char* msg, char** ppRet) { return EncryptText(BUILTIN_PASSWORD, msg, ppRet); }
    BOOL JDEncryptUtil_DecryptMessageWithUTF8(const char* enc, char** ppRet) { return DecryptText(BUILTIN_PASSWORD, enc, ppRet); }
    BOOL JDEncryptUtil_EncryptMessageWithPasswordAndUTF8(const char* pw, const char* msg, char** ppRet) { return EncryptText(pw, msg, ppRet); }
    BOOL JDEncryptUtil_DecryptMessageWithPasswordAndUTF8(const char* pw, const char* enc, char** ppRet) { return DecryptText(pw, enc, ppRet); }

    BOOL JDEncryptUtil_AES_Encrypt(const unsigned char* in, int len, const unsigned char* pw, int pwlen, unsigned char** ppResult, int* pLen)
    { return CryptBytes(true, in, len, pw, pwlen, ppResult, pLen); }
    BOOL JDEncryptUtil_AES_Decrypt(const unsigned char* in, int len, const unsigned char* pw, int pwlen, unsigned char** ppResult, int* pLen)
    { return CryptBytes(false, in, len, pw, pwlen, ppResult, pLen); }
    BOOL JDEncryptUtil_AES_EncryptWithUTF8(const unsigned char* in, int len, const unsigned char* pw, int pwlen, unsigned char** ppResult, int* pLen)
    { return CryptBytes(true, in, len, pw, pwlen, ppResult, pLen); }
    BOOL JDEncryptUtil_AES_DecryptWithUTF8(const unsigned char* in, int len, const unsigned char* pw, int pwlen, unsigned char** ppResult, int* pLen)
    { return CryptBytes(false, in, len, pw, pwlen, ppResult, pLen); }

    void JDEncryptUtil_FreeBuffer(void* p) { free(p); }
}

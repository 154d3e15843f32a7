/*
 * Stand-in for Windows' advapi32.dll CryptoAPI under Mono: the calls the Client Generator makes to
 * encrypt and decrypt .connect files (006 AESEncryption), doing the work as the CryptoAPI documents
 * it, with OpenSSL's libcrypto:
 *  - provider PROV_RSA_AES with CRYPT_VERIFYCONTEXT; hash CALG_MD5;
 *  - CryptDeriveKey CALG_AES_256 from a hash: the hash value is expanded by the documented rule for
 *    a non-SHA-2 hash and an AES key (64-byte 0x36 and 0x5C pads XORed with it, each hashed again,
 *    the two results joined; the key is the first 32 bytes);
 *  - the key's defaults: CBC, IV of zeros, PKCS#7 padding added and checked on the Final call,
 *    the chaining carried from one call to the next until then.
 * stubs/mono-run.sh builds it and maps advapi32.dll here (Mono's dllmap).
 * link: -lcrypto
 */
#include <errno.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>

typedef int BOOL;
typedef unsigned int DWORD;

#define PROV_RSA_AES 24
#define CRYPT_VERIFYCONTEXT 0xF0000000u
#define CALG_MD5 0x8003
#define CALG_AES_256 0x6610
#define AES_BLOCK 16

/* Error codes as GetLastError gives them on Windows (Mono hands errno on to Marshal.GetLastWin32Error). */
#define ERROR_MORE_DATA 234
#define NTE_BAD_DATA ((int)0x80090005)
#define NTE_BAD_LEN ((int)0x80090004)
#define NTE_BAD_HASH ((int)0x80090002)
#define NTE_BAD_ALGID ((int)0x80090008)
#define NTE_BAD_FLAGS ((int)0x80090009)
#define NTE_BAD_PROV_TYPE ((int)0x80090014)

typedef struct { EVP_MD_CTX *md; } Hash;
typedef struct { unsigned char key[32]; EVP_CIPHER_CTX *enc, *dec; } Key;

static BOOL fail(int error) { errno = error; return 0; }

BOOL CryptAcquireContext(void **phProv, const char *container, const char *provider, DWORD provType, DWORD flags)
{
    if (provType != PROV_RSA_AES)
        return fail(NTE_BAD_PROV_TYPE);
    if (flags != CRYPT_VERIFYCONTEXT)
        return fail(NTE_BAD_FLAGS);
    *phProv = calloc(1, 1);
    return 1;
}

BOOL CryptReleaseContext(void *hProv, DWORD flags)
{
    free(hProv);
    return 1;
}

BOOL CryptCreateHash(void *hProv, DWORD algId, void *hKey, DWORD flags, Hash **phHash)
{
    if (algId != CALG_MD5)
        return fail(NTE_BAD_ALGID);
    Hash *hash = calloc(1, sizeof(Hash));
    hash->md = EVP_MD_CTX_new();
    EVP_DigestInit_ex(hash->md, EVP_md5(), NULL);
    *phHash = hash;
    return 1;
}

BOOL CryptHashData(Hash *hHash, const unsigned char *data, DWORD len, DWORD flags)
{
    return EVP_DigestUpdate(hHash->md, data, len);
}

BOOL CryptDestroyHash(Hash *hHash)
{
    EVP_MD_CTX_free(hHash->md);
    free(hHash);
    return 1;
}

static void md5(const unsigned char *data, size_t len, unsigned char *out)
{
    EVP_Digest(data, len, out, NULL, EVP_md5(), NULL);
}

BOOL CryptDeriveKey(void *hProv, DWORD algId, Hash *hBaseData, DWORD flags, Key **phKey)
{
    if (algId != CALG_AES_256)
        return fail(NTE_BAD_ALGID);

    unsigned char value[EVP_MAX_MD_SIZE], pad1[64], pad2[64];
    unsigned int k;
    EVP_MD_CTX *done = EVP_MD_CTX_new();
    EVP_MD_CTX_copy_ex(done, hBaseData->md);
    EVP_DigestFinal_ex(done, value, &k);
    EVP_MD_CTX_free(done);

    memset(pad1, 0x36, sizeof pad1);
    memset(pad2, 0x5C, sizeof pad2);
    for (unsigned int i = 0; i < k; i++) {
        pad1[i] ^= value[i];
        pad2[i] ^= value[i];
    }
    Key *key = calloc(1, sizeof(Key));
    md5(pad1, sizeof pad1, key->key);
    md5(pad2, sizeof pad2, key->key + 16);
    *phKey = key;
    return 1;
}

/* The key's cipher for one direction: started with a zero IV at the first call after a Final one. */
static EVP_CIPHER_CTX *cipher(Key *key, int encrypt)
{
    EVP_CIPHER_CTX **ctx = encrypt ? &key->enc : &key->dec;
    if (*ctx == NULL) {
        unsigned char iv[AES_BLOCK] = { 0 };
        *ctx = EVP_CIPHER_CTX_new();
        EVP_CipherInit_ex(*ctx, EVP_aes_256_cbc(), NULL, key->key, iv, encrypt);
        EVP_CIPHER_CTX_set_padding(*ctx, 0);
    }
    return *ctx;
}

static void finish(EVP_CIPHER_CTX **ctx)
{
    EVP_CIPHER_CTX_free(*ctx);
    *ctx = NULL;
}

BOOL CryptEncrypt(Key *hKey, void *hHash, BOOL final, DWORD flags, unsigned char *data, DWORD *dataLen, DWORD bufLen)
{
    if (hHash != NULL)
        return fail(NTE_BAD_HASH);
    DWORD len = *dataLen;
    DWORD needed = final ? (len / AES_BLOCK + 1) * AES_BLOCK : len;
    if (!final && len % AES_BLOCK != 0)
        return fail(NTE_BAD_LEN);
    *dataLen = needed;
    if (data == NULL)
        return 1;
    if (bufLen < needed)
        return fail(ERROR_MORE_DATA);

    memset(data + len, (int)(needed - len), needed - len);
    int out;
    EVP_CipherUpdate(cipher(hKey, 1), data, &out, data, (int)needed);
    if (final)
        finish(&hKey->enc);
    return 1;
}

BOOL CryptDecrypt(Key *hKey, void *hHash, BOOL final, DWORD flags, unsigned char *data, DWORD *dataLen)
{
    if (hHash != NULL)
        return fail(NTE_BAD_HASH);
    DWORD len = *dataLen;
    if (len % AES_BLOCK != 0) {
        finish(&hKey->dec);
        return fail(NTE_BAD_DATA);
    }
    int out;
    EVP_CipherUpdate(cipher(hKey, 0), data, &out, data, (int)len);
    if (final) {
        finish(&hKey->dec);
        unsigned int pad = len > 0 ? data[len - 1] : 0;
        if (pad < 1 || pad > AES_BLOCK)
            return fail(NTE_BAD_DATA);
        for (DWORD i = len - pad; i < len; i++)
            if (data[i] != pad)
                return fail(NTE_BAD_DATA);
        len -= pad;
    }
    *dataLen = len;
    return 1;
}

BOOL CryptDestroyKey(Key *hKey)
{
    finish(&hKey->enc);
    finish(&hKey->dec);
    free(hKey);
    return 1;
}

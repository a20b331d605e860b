/*
 * Stand-in for the native PIV middleware (the SP 800-73-4 client API) that QuaveNia loads, and for
 * one virtual PIV card held in memory behind it. It talks to no reader: the card's data objects
 * and key slots live in this process, and keys are generated and used with OpenSSL's libcrypto.
 * The exports and their signatures are those that PIVAPIWrapperDelegateContract maps (cdecl).
 */
#include <pthread.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

#include <openssl/bn.h>
#include <openssl/core_names.h>
#include <openssl/ec.h>
#include <openssl/evp.h>
#include <openssl/rsa.h>

#define EXPORT __attribute__((visibility("default")))

/* PIVAPIReturnCode values */
#define PIV_OK 0x00
#define PIV_CONNECTION_DESCRIPTION_MALFORMED 0x01
#define PIV_CONNECTION_FAILURE 0x02
#define PIV_INVALID_CARD_HANDLE 0x05
#define PIV_CARD_APPLICATION_NOT_FOUND 0x06
#define PIV_AUTHENTICATOR_MALFORMED 0x07
#define PIV_AUTHENTICATION_FAILURE 0x08
#define PIV_INVALID_OID 0x09
#define PIV_DATA_OBJECT_NOT_FOUND 0x0A
#define PIV_SECURITY_CONDITIONS_NOT_SATISFIED 0x0B
#define PIV_INVALID_KEYREF_OR_ALGORITHM 0x0D
#define PIV_INVALID_KEY_OR_KEYALG_COMBINATION 0x0E
#define PIV_INPUT_BYTES_MALFORMED 0x0F
#define PIV_INSUFFICIENT_CARD_RESOURCE 0x10
#define PIV_INSUFFICIENT_BUFFER 0x14

/* AlgoId values */
#define RSA1024_ALGO 0x06
#define RSA2048_ALGO 0x07
#define ECC_P256_ALGO 0x11
#define ECC_P384_ALGO 0x14

#define MAX_SESSIONS 64

static const char MIDDLEWARE_VERSION[] = "800-73-4 Client API with SM";
static const uint8_t PIV_AID[] = { 0xA0, 0x00, 0x00, 0x03, 0x08, 0x00, 0x00, 0x10, 0x00, 0x01, 0x00 };
static const uint8_t APPLICATION_PROPERTIES[] = {
    0x61, 0x11, 0x4F, 0x06, 0x00, 0x00, 0x10, 0x00, 0x01, 0x00,
    0x79, 0x07, 0x4F, 0x05, 0xA0, 0x00, 0x00, 0x03, 0x08 };
static const char CARD_PIN[] = "123456";

struct session
{
    uint32_t handle;
    int selected;
    int secure;
    int loggedIn;
};

struct data_object
{
    uint8_t *oid;
    uint32_t oidLen;
    uint8_t *data;
    uint32_t dataLen;
    struct data_object *next;
};

struct key_slot
{
    EVP_PKEY *key;
    uint8_t algId;
};

/* The one virtual card, shared by every caller of this loaded library. */
static pthread_mutex_t cardLock = PTHREAD_MUTEX_INITIALIZER;
static struct session sessions[MAX_SESSIONS];
static uint32_t lastHandle;
static struct data_object *dataObjects;
static struct key_slot keySlots[256];

/* Reads a DER length at p; sets *len and *hdr (the bytes of the length itself). */
static int der_read_len(const uint8_t *p, size_t avail, size_t *len, size_t *hdr)
{
    size_t n, i;

    if (avail < 1)
        return 0;
    if (p[0] < 0x80)
    {
        *len = p[0];
        *hdr = 1;
        return 1;
    }
    n = p[0] & 0x7F;
    if (n < 1 || n > 4 || avail < 1 + n)
        return 0;
    *len = 0;
    for (i = 1; i <= n; i++)
        *len = (*len << 8) | p[i];
    *hdr = 1 + n;
    return 1;
}

/* Writes a DER length at p and returns its size. */
static size_t der_write_len(uint8_t *p, size_t len)
{
    size_t n = 0, i;

    if (len < 0x80)
    {
        p[0] = (uint8_t)len;
        return 1;
    }
    for (i = len; i != 0; i >>= 8)
        n++;
    p[0] = (uint8_t)(0x80 + n);
    for (i = 0; i < n; i++)
        p[n - i] = (uint8_t)(len >> (8 * i));
    return 1 + n;
}

/* Reads the single-byte-tag TLV at *p within end; sets its tag and value and moves *p past it. */
static int tlv_next(const uint8_t **p, const uint8_t *end, uint8_t *tag, const uint8_t **value, size_t *len)
{
    size_t hdr;

    if (*p >= end)
        return 0;
    *tag = **p;
    if (!der_read_len(*p + 1, (size_t)(end - *p - 1), len, &hdr) || *len > (size_t)(end - *p - 1 - hdr))
        return 0;
    *value = *p + 1 + hdr;
    *p = *value + *len;
    return 1;
}

/* Copies n bytes to the caller's buffer, or tells the size needed. */
static uint32_t copy_out(const uint8_t *src, size_t n, uint8_t *dst, uint32_t *dstLen)
{
    if (*dstLen < n)
    {
        *dstLen = (uint32_t)n;
        return PIV_INSUFFICIENT_BUFFER;
    }
    memcpy(dst, src, n);
    *dstLen = (uint32_t)n;
    return PIV_OK;
}

static struct session *find_session(uint32_t hCard)
{
    int i;

    for (i = 0; hCard != 0 && i < MAX_SESSIONS; i++)
        if (sessions[i].handle == hCard)
            return &sessions[i];
    return NULL;
}

/* The session of hCard, with the PIV application selected and, where asked, logged in. */
static uint32_t open_session(uint32_t hCard, int needLogin, struct session **s)
{
    *s = find_session(hCard);
    if (*s == NULL)
        return PIV_INVALID_CARD_HANDLE;
    if (!(*s)->selected)
        return PIV_CARD_APPLICATION_NOT_FOUND;
    if (needLogin && !(*s)->loggedIn)
        return PIV_SECURITY_CONDITIONS_NOT_SATISFIED;
    return PIV_OK;
}

static struct data_object *find_object(const uint8_t *oid, uint32_t oidLen)
{
    struct data_object *o;

    for (o = dataObjects; o != NULL; o = o->next)
        if (o->oidLen == oidLen && memcmp(o->oid, oid, oidLen) == 0)
            return o;
    return NULL;
}

EXPORT uint32_t PIVMiddlewareVersion(char *version)
{
    memcpy(version, MIDDLEWARE_VERSION, sizeof(MIDDLEWARE_VERSION));
    return PIV_OK;
}

EXPORT uint32_t PIVConnect(int32_t shared, const uint8_t *desc, uint32_t *descLen, uint32_t *hCard)
{
    const uint8_t *p, *end, *value;
    size_t len, hdr;
    uint8_t tag;
    int i, first = 1;
    uint32_t ret = PIV_CONNECTION_FAILURE;

    (void)shared;
    if (desc == NULL || *descLen < 3 || desc[0] != 0x7F || desc[1] != 0x21
        || !der_read_len(desc + 2, *descLen - 2, &len, &hdr) || 2 + hdr + len != *descLen || len == 0)
        return PIV_CONNECTION_DESCRIPTION_MALFORMED;
    end = desc + *descLen;
    for (p = desc + 2 + hdr; p < end; first = 0)
    {
        if (!tlv_next(&p, end, &tag, &value, &len) || (first && (tag < 0x81 || tag > 0x86)))
            return PIV_CONNECTION_DESCRIPTION_MALFORMED;
    }

    pthread_mutex_lock(&cardLock);
    for (i = 0; i < MAX_SESSIONS; i++)
    {
        if (sessions[i].handle == 0)
        {
            if (++lastHandle == 0)
                lastHandle = 1;
            memset(&sessions[i], 0, sizeof(sessions[i]));
            sessions[i].handle = lastHandle;
            *hCard = lastHandle;
            ret = PIV_OK;
            break;
        }
    }
    pthread_mutex_unlock(&cardLock);
    return ret;
}

EXPORT uint32_t PIVDisconnect(uint32_t hCard)
{
    struct session *s;

    pthread_mutex_lock(&cardLock);
    s = find_session(hCard);
    if (s != NULL)
        s->handle = 0;
    pthread_mutex_unlock(&cardLock);
    return s != NULL ? PIV_OK : PIV_INVALID_CARD_HANDLE;
}

EXPORT uint32_t PIVSelectCardApplication(uint32_t hCard, const uint8_t *aid, uint32_t aidLen, uint8_t *props, uint32_t *propsLen)
{
    struct session *s;
    uint32_t ret;

    pthread_mutex_lock(&cardLock);
    s = find_session(hCard);
    if (s == NULL)
        ret = PIV_INVALID_CARD_HANDLE;
    else if (aid == NULL || aidLen < 5 || aidLen > sizeof(PIV_AID) || memcmp(aid, PIV_AID, aidLen) != 0)
        ret = PIV_CARD_APPLICATION_NOT_FOUND;
    else
    {
        ret = copy_out(APPLICATION_PROPERTIES, sizeof(APPLICATION_PROPERTIES), props, propsLen);
        if (ret == PIV_OK)
            s->selected = 1;
    }
    pthread_mutex_unlock(&cardLock);
    return ret;
}

EXPORT uint32_t PIVEstablishSecureMessaging(uint32_t hCard)
{
    struct session *s;
    uint32_t ret;

    pthread_mutex_lock(&cardLock);
    ret = open_session(hCard, 0, &s);
    if (ret == PIV_OK)
        s->secure = 1;
    pthread_mutex_unlock(&cardLock);
    return ret;
}

/* Checks the authenticator 67 L { 81 L <PIN>, 83 01 <key reference> }. */
static uint32_t check_authenticator(const uint8_t *auth, uint32_t authLen)
{
    const uint8_t *p = auth, *end = auth + authLen, *outer, *pin, *keyRef;
    size_t outerLen, pinLen, keyRefLen;
    uint8_t tag, pinTag, keyRefTag;

    if (auth == NULL || !tlv_next(&p, end, &tag, &outer, &outerLen) || tag != 0x67 || p != end)
        return PIV_AUTHENTICATOR_MALFORMED;
    p = outer;
    end = outer + outerLen;
    if (!tlv_next(&p, end, &pinTag, &pin, &pinLen) || !tlv_next(&p, end, &keyRefTag, &keyRef, &keyRefLen)
        || p != end || pinTag != 0x81 || pinLen > 8 || keyRefTag != 0x83 || keyRefLen != 1
        || (keyRef[0] != 0x80 && keyRef[0] != 0x00))
        return PIV_AUTHENTICATOR_MALFORMED;
    while (pinLen > 0 && pin[pinLen - 1] == 0xFF)
        pinLen--;
    if (pinLen != strlen(CARD_PIN) || memcmp(pin, CARD_PIN, pinLen) != 0)
        return PIV_AUTHENTICATION_FAILURE;
    return PIV_OK;
}

EXPORT uint32_t PIVLogIntoCardApplication(uint32_t hCard, const uint8_t *auth, uint32_t authLen)
{
    struct session *s;
    uint32_t ret;

    pthread_mutex_lock(&cardLock);
    ret = open_session(hCard, 0, &s);
    if (ret == PIV_OK)
        ret = check_authenticator(auth, authLen);
    if (ret == PIV_OK)
        s->loggedIn = 1;
    pthread_mutex_unlock(&cardLock);
    return ret;
}

EXPORT uint32_t PIVGetData(uint32_t hCard, const uint8_t *oid, uint32_t oidLen, uint8_t *data, uint32_t *dataLen)
{
    struct session *s;
    struct data_object *o;
    uint32_t ret;

    pthread_mutex_lock(&cardLock);
    ret = open_session(hCard, 0, &s);
    if (ret == PIV_OK && (oid == NULL || oidLen == 0))
        ret = PIV_INVALID_OID;
    if (ret == PIV_OK)
    {
        o = find_object(oid, oidLen);
        ret = o == NULL ? PIV_DATA_OBJECT_NOT_FOUND : copy_out(o->data, o->dataLen, data, dataLen);
    }
    pthread_mutex_unlock(&cardLock);
    return ret;
}

EXPORT uint32_t PIVPutData(uint32_t hCard, const uint8_t *oid, uint32_t oidLen, const uint8_t *data, uint32_t dataLen)
{
    struct session *s;
    struct data_object *o;
    uint8_t *copy;
    uint32_t ret;

    pthread_mutex_lock(&cardLock);
    ret = open_session(hCard, 1, &s);
    if (ret == PIV_OK && (oid == NULL || oidLen == 0))
        ret = PIV_INVALID_OID;
    if (ret == PIV_OK)
    {
        o = find_object(oid, oidLen);
        if (o == NULL && (o = calloc(1, sizeof(*o))) != NULL)
        {
            o->oid = malloc(oidLen);
            if (o->oid == NULL)
            {
                free(o);
                o = NULL;
            }
            else
            {
                memcpy(o->oid, oid, oidLen);
                o->oidLen = oidLen;
                o->next = dataObjects;
                dataObjects = o;
            }
        }
        copy = o != NULL ? malloc(dataLen + 1) : NULL;
        if (copy == NULL)
            ret = PIV_INSUFFICIENT_CARD_RESOURCE;
        else
        {
            if (dataLen != 0)
                memcpy(copy, data, dataLen);
            free(o->data);
            o->data = copy;
            o->dataLen = dataLen;
        }
    }
    pthread_mutex_unlock(&cardLock);
    return ret;
}

EXPORT uint32_t PIVLogoutOfCardApplication(uint32_t hCard)
{
    struct session *s;
    uint32_t ret;

    pthread_mutex_lock(&cardLock);
    ret = open_session(hCard, 0, &s);
    if (ret == PIV_OK)
    {
        s->selected = 0;
        s->secure = 0;
        s->loggedIn = 0;
    }
    pthread_mutex_unlock(&cardLock);
    return ret;
}

static EVP_PKEY *generate_key(uint8_t algId)
{
    switch (algId)
    {
    case RSA1024_ALGO:
        return EVP_RSA_gen(1024);
    case RSA2048_ALGO:
        return EVP_RSA_gen(2048);
    case ECC_P256_ALGO:
        return EVP_EC_gen("P-256");
    case ECC_P384_ALGO:
        return EVP_EC_gen("P-384");
    default:
        return NULL;
    }
}

/* Writes tag, DER length and value at p and returns the size written. */
static size_t put_tlv(uint8_t *p, uint8_t tag, const uint8_t *value, size_t len)
{
    size_t hdr;

    p[0] = tag;
    hdr = der_write_len(p + 1, len);
    memcpy(p + 1 + hdr, value, len);
    return 1 + hdr + len;
}

/* Encodes the public key as 7F49 L { 81 modulus, 82 exponent } or 7F49 L { 86 point }. */
static size_t encode_public_key(EVP_PKEY *key, uint8_t algId, uint8_t *out)
{
    uint8_t inner[600], number[512];
    size_t innerLen = 0, pointLen = 0, hdr;
    BIGNUM *n = NULL, *e = NULL;

    if (algId == RSA1024_ALGO || algId == RSA2048_ALGO)
    {
        if (EVP_PKEY_get_bn_param(key, OSSL_PKEY_PARAM_RSA_N, &n) && EVP_PKEY_get_bn_param(key, OSSL_PKEY_PARAM_RSA_E, &e))
        {
            innerLen = put_tlv(inner, 0x81, number, (size_t)BN_bn2bin(n, number));
            innerLen += put_tlv(inner + innerLen, 0x82, number, (size_t)BN_bn2bin(e, number));
        }
        BN_free(n);
        BN_free(e);
    }
    else if (EVP_PKEY_get_octet_string_param(key, OSSL_PKEY_PARAM_ENCODED_PUBLIC_KEY, number, sizeof(number), &pointLen))
        innerLen = put_tlv(inner, 0x86, number, pointLen);
    if (innerLen == 0)
        return 0;
    out[0] = 0x7F;
    out[1] = 0x49;
    hdr = der_write_len(out + 2, innerLen);
    memcpy(out + 2 + hdr, inner, innerLen);
    return 2 + hdr + innerLen;
}

static int is_key_slot(uint8_t keyRef)
{
    return (keyRef >= 0x9A && keyRef <= 0x9E && keyRef != 0x9B) || (keyRef >= 0x82 && keyRef <= 0x95);
}

EXPORT uint32_t PIVGenerateKeyPair(uint32_t hCard, uint8_t keyRef, uint8_t algId, uint8_t *pub, uint32_t *pubLen)
{
    struct session *s;
    EVP_PKEY *key = NULL;
    uint8_t encoded[700];
    size_t encodedLen = 0;
    uint32_t ret;

    pthread_mutex_lock(&cardLock);
    ret = open_session(hCard, 1, &s);
    if (ret == PIV_OK && (!is_key_slot(keyRef) || (algId != RSA1024_ALGO && algId != RSA2048_ALGO
        && algId != ECC_P256_ALGO && algId != ECC_P384_ALGO)))
        ret = PIV_INVALID_KEYREF_OR_ALGORITHM;
    if (ret == PIV_OK)
    {
        key = generate_key(algId);
        encodedLen = key != NULL ? encode_public_key(key, algId, encoded) : 0;
        ret = encodedLen == 0 ? PIV_INSUFFICIENT_CARD_RESOURCE : copy_out(encoded, encodedLen, pub, pubLen);
    }
    if (ret == PIV_OK)
    {
        EVP_PKEY_free(keySlots[keyRef].key);
        keySlots[keyRef].key = key;
        keySlots[keyRef].algId = algId;
    }
    else
        EVP_PKEY_free(key);
    pthread_mutex_unlock(&cardLock);
    return ret;
}

/* RSA: the raw private-key operation on a modulus-sized input; ECC: a DER ECDSA signature of the hash. */
static uint32_t private_key_operation(EVP_PKEY *key, uint8_t algId, const uint8_t *in, uint32_t inLen, uint8_t *out, uint32_t *outLen)
{
    EVP_PKEY_CTX *ctx;
    size_t size = (size_t)EVP_PKEY_get_size(key);
    int rsa = algId == RSA1024_ALGO || algId == RSA2048_ALGO, ok;

    if (in == NULL || inLen == 0 || (rsa && inLen != size))
        return PIV_INPUT_BYTES_MALFORMED;
    if (*outLen < size)
    {
        *outLen = (uint32_t)size;
        return PIV_INSUFFICIENT_BUFFER;
    }
    ctx = EVP_PKEY_CTX_new(key, NULL);
    if (ctx == NULL)
        return PIV_INSUFFICIENT_CARD_RESOURCE;
    if (rsa)
        ok = EVP_PKEY_decrypt_init(ctx) > 0 && EVP_PKEY_CTX_set_rsa_padding(ctx, RSA_NO_PADDING) > 0
            && EVP_PKEY_decrypt(ctx, out, &size, in, inLen) > 0;
    else
        ok = EVP_PKEY_sign_init(ctx) > 0 && EVP_PKEY_sign(ctx, out, &size, in, inLen) > 0;
    EVP_PKEY_CTX_free(ctx);
    if (!ok)
        return PIV_INPUT_BYTES_MALFORMED;
    *outLen = (uint32_t)size;
    return PIV_OK;
}

EXPORT uint32_t PIVCrypt(uint32_t hCard, uint8_t algId, uint8_t keyRef, const uint8_t *in, uint32_t inLen, uint8_t *out, uint32_t *outLen)
{
    struct session *s;
    uint32_t ret;

    pthread_mutex_lock(&cardLock);
    ret = open_session(hCard, 1, &s);
    if (ret == PIV_OK && (keySlots[keyRef].key == NULL || keySlots[keyRef].algId != algId))
        ret = PIV_INVALID_KEY_OR_KEYALG_COMBINATION;
    if (ret == PIV_OK)
        ret = private_key_operation(keySlots[keyRef].key, algId, in, inLen, out, outLen);
    pthread_mutex_unlock(&cardLock);
    return ret;
}

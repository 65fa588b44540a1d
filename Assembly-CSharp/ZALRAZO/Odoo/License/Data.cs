/*
 * Holds one license answer from the server's JSON-RPC endpoint together with the license it
 * carries. A response is read either into one instance or, when its result groups entries by
 * serial and then by application id, into one instance per entry. Both paths share
 * LoadFromRpcResult to fill the status, activation counts, message id and expiration dates. The
 * encrypted license_string can also be saved to disk and loaded back. DecryptLicenseString turns
 * it into license_json using an RSA-wrapped AES key, so the string must be received or loaded
 * before decrypting.
 */
using ZALRAZO.Core.Utils.JSON;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading.Tasks;
using ZALRAZO.Core.Utils;
using System.Collections.Generic;
using System.IO.Compression;
using System.Text;

namespace ZALRAZO.Odoo.License
{
    public class Data
    {
        /// <summary>
        /// Both expiration dates must match this pattern exactly under the invariant culture; a
        /// value with a 'T' separator or without seconds fails to parse.
        /// </summary>
        private const string __DATETIME_FORMAT = "yyyy-MM-dd HH:mm:ss";

        public string http_json { get; private set; }
        public string license_json { get; private set; }
        public string license_string { get; private set; }
        /// <summary>
        /// "\r\n" is listed first so a CRLF pair counts as one break rather than two; empty lines
        /// are kept, which matters because decryption skips exactly the first entry.
        /// </summary>
        public string[] GetLicenseStringAsLines()
        {
            return license_string.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
        }
        public string lastMessage_id { get; private set; }
        public int remainingActivation { get; private set; }
        public int passRemainingActivations { get; private set; }
        public DateTime expirationDateLicense { get; private set; }
        public DateTime expirationDateValidation { get; private set; }
        public int applicationID { get; private set; }
        public string serial { get; private set; }

        /// <summary>
        /// Both status fields are reset first because LoadFromRpcResult leaves them untouched when
        /// the result code is neither 0 nor 1 or the message id does not parse, so a reused
        /// instance would otherwise keep old values.
        /// </summary>
        public Data LoadFromHttpResponse(HttpResponseMessage response)
        {
            lastHttpResult = HttpResult.None;
            lastHttpMessageID = HttpMessageID.None;

            http_json = response.Content.ReadAsStringAsync().Result;
            // The body is expected to be a JSON-RPC envelope whose "result" object holds the
            // license fields; the blocking .Result waits for the whole body on the calling thread.
            JSONClass rpcResult = JSON.Parse(http_json)["result"].AsObject;
            
            LoadFromRpcResult(rpcResult);

            return this;
        }

        /// <summary>
        /// Fills every parsed field from one leaf object, whether it is the whole result of a
        /// single answer or one serial/application entry of a grouped answer.
        /// </summary>
        private void LoadFromRpcResult(JSONClass rpcResult)
        {
            // A missing license_string becomes empty rather than null, which later makes
            // SaveToFile write nothing.
            license_string = rpcResult.HasChild("license_string") ? rpcResult["license_string"].AsString : string.Empty;
            if (rpcResult.HasChild("result"))
            {
                // Only codes 0 and 1 are mapped; any other value keeps whatever lastHttpResult
                // held before.
                if (rpcResult["result"].AsInt == 0)
                    lastHttpResult = HttpResult.Success;
                else if (rpcResult["result"].AsInt == 1)
                    lastHttpResult = HttpResult.Error;
            }
            else
            {
                lastHttpResult = HttpResult.None;
            }

            // -1 marks an absent count, distinct from 0 remaining activations.
            remainingActivation = rpcResult["remaining_activation"].GetInt(aDefault: -1);
            passRemainingActivations = rpcResult["pass_remaining_activation"].GetInt(aDefault: -1);

            lastMessage_id = rpcResult["message_id"].AsString;
            // Enum.TryParse accepts a member name or a numeric string; anything else leaves
            // lastHttpMessageID unchanged while lastMessage_id still keeps the raw text.
            if (Enum.TryParse(lastMessage_id, out HttpMessageID id))
            {
                lastHttpMessageID = id;
            }

            CultureInfo ci = CultureInfo.InvariantCulture;
            JSONClass expiration_dates = rpcResult["expiration_date"].AsObject;
            // On a parse failure TryParseExact yields DateTime.MinValue, so an absent or malformed
            // date shows up as MinValue rather than as an exception.
            DateTime.TryParseExact(expiration_dates["license"].AsString, __DATETIME_FORMAT, ci, DateTimeStyles.None, out DateTime license_expirationDate);
            expirationDateLicense = license_expirationDate;
            DateTime.TryParseExact(expiration_dates["validation"].AsString, __DATETIME_FORMAT, ci, DateTimeStyles.None, out DateTime validation_expirationDate);
            expirationDateValidation = validation_expirationDate;
        }

        public static Data CreateFromHttpResponse(HttpResponseMessage response)
        {
            return new Data().LoadFromHttpResponse(response);
        }

        /// <summary>
        /// Expects result shaped as serial → application id → leaf. For example, result
        /// {"S1":{"12":{...},"15":{...}}} gives two instances with serial S1 and application ids 12
        /// and 15, each filled from its own leaf.
        /// </summary>
        public static Data[] CreateAllDataFromHttpResponse(HttpResponseMessage response)
        {
            List<Data> datas = new List<Data>();

            string httpAnswer = response.Content.ReadAsStringAsync().Result;
            JSONClass rpcResult = JSON.Parse(httpAnswer)["result"].AsObject;

            for (int i = 0; i < rpcResult.count; i++) // i = serial
            {
                JSONClass lastlevelnode = rpcResult[i].AsObject;
                // The serial is taken from the key under which this child sits in the result
                // object.
                string serial = rpcResult.Key(lastlevelnode);
                for (int j = 0; j < lastlevelnode.count; j++)
                {
                    JSONClass levelnode = lastlevelnode[j].AsObject;
                    // A key that is not an integer leaves applicationID at 0, because TryParse
                    // outputs 0 on failure.
                    int.TryParse(lastlevelnode.Key(levelnode), out int applicationID);
                    Data data = new Data()
                    {
                        serial = serial,
                        applicationID = applicationID
                    };
                    data.LoadFromRpcResult(levelnode);
                    datas.Add(data);
                }
            }

            return datas.ToArray();
        }

        public HttpMessageID lastHttpMessageID { get; private set; }
        public HttpResult lastHttpResult { get; private set; }

        /// <summary>
        /// Wraps a license string in a fresh instance and decrypts it, returning that instance with
        /// license_json filled.
        /// </summary>
        public static Data DecryptLicenseString(string licenseString, string[] privateKey)
        {
            return new Data() { license_string = licenseString }.DecryptLicenseString(privateKey);
        }

        public Data DecryptLicenseString(string privateKey)
        {
            string[] privateKeySplit = privateKey.Split(new string[] { "\r\n", "\r", "\n" }, StringSplitOptions.None);
            return DecryptLicenseString(privateKeySplit);
        }

        /// <summary>
        /// The license payload is laid out as an RSA block holding the AES key, then a 16-byte IV,
        /// then the AES ciphertext, all base64 encoded after a first header line.
        /// </summary>
        public Data DecryptLicenseString(string[] privateKey)
        {
            string key = string.Empty;
            foreach (string split in privateKey)
            {
                // Drops PEM armor lines starting with "-----" and blank lines, then concatenates
                // the rest into the base64 key body.
                if (!split.StartsWith("-----") && split.Trim() != string.Empty)
                {
                    key += split;
                }
            }
            if (string.IsNullOrEmpty(key)) throw new Exception("Missing RSA private key");

            RSACryptoServiceProvider rsaCryptoServiceProvider = ZALRAZO.Core.Utils.RSA.CreateRsaProviderFromPrivateKey(key);
            // The RSA block length equals the key size in bytes; for a 2048-bit key that is 256
            // bytes, so the IV occupies bytes 256 to 271 and the ciphertext starts at byte 272.
            int rsaKeySize = rsaCryptoServiceProvider.KeySize / 8;

            // The first line of the license string is a header and is not part of the base64
            // payload.
            List<string> agregator = GetLicenseStringAsLines().Skip(1).ToList();
            byte[] encryptedBytes = Convert.FromBase64String(string.Join("", agregator));
            // An empty payload returns without decrypting, leaving license_json as it was; a
            // non-empty payload shorter than the RSA block plus 16 bytes makes the following
            // copies throw.
            if (encryptedBytes.Length == 0) return this;

            // get the RSA block
            byte[] encRSA = new byte[rsaKeySize];
            Array.Copy(encryptedBytes, 0, encRSA, 0, encRSA.Length);

            // get the AES iv
            byte[] iv = new byte[16];
            Array.Copy(encryptedBytes, encRSA.Length, iv, 0, iv.Length);

            // get the AES data
            byte[] encData = new byte[encryptedBytes.Length - encRSA.Length - iv.Length];
            // The ciphertext is whatever follows the IV; for a 400-byte payload and a 256-byte RSA
            // block that is 400 - 256 - 16 = 128 bytes.
            Array.Copy(encryptedBytes, encRSA.Length + iv.Length, encData, 0, encData.Length);

            // decrypt key with RSA
            byte[] key1 = rsaCryptoServiceProvider.Decrypt(encRSA, true);

            // decrypt data with AES
            AesCryptoServiceProvider aesAlg = new AesCryptoServiceProvider()
            {
                Key = key1,
                IV = iv,
                Mode = CipherMode.CBC,
                Padding = PaddingMode.None
            };

            // Create a decryptor to perform the stream transform.
            ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

            // Create the streams used for decryption.
            using (MemoryStream msDecrypt = new MemoryStream(encData))
            {
                using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                {
                    using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                    {
                        // The decrypted bytes are read as text into license_json.
                        license_json = srDecrypt.ReadToEnd();
                    }
                }
            }

            AesCryptoServiceProvider uncompAes = new AesCryptoServiceProvider()
            {
                Key = key1,
                IV = iv,
                Mode = CipherMode.CFB,
                Padding = PaddingMode.None
            };

            // Create a decryptor to perform the stream transform.
            ICryptoTransform uncompDecryptor = uncompAes.CreateDecryptor(uncompAes.Key, uncompAes.IV);

            // Create the streams used for decryption.
            using (MemoryStream uncompStreamDecryptor = new MemoryStream(encData))
            {
                using (CryptoStream aesStreamDecryptor = new CryptoStream(uncompStreamDecryptor, uncompDecryptor, CryptoStreamMode.Read))
                {
                    byte[] decryptedBytes = new byte[encData.Length];
                    int decryptedByteCount = aesStreamDecryptor.Read(decryptedBytes, 0, decryptedBytes.Length);
                    string license = Encoding.UTF8.GetString(decryptedBytes, 0, decryptedByteCount);
                }
            }

            return this;
        }

        /// <summary>
        /// Writes nothing and returns false when license_string is null or empty; otherwise the
        /// parent directory is created first because WriteAllTextAsync does not create it.
        /// </summary>
        public async Task<bool> SaveToFile(string fullpath)
        {
            bool result = false;
            if (!string.IsNullOrEmpty(license_string))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fullpath));
                await File.WriteAllTextAsync(fullpath, license_string);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Only restores the encrypted string; license_json stays unset until DecryptLicenseString
        /// is called, and a missing file returns false with the previous string kept.
        /// </summary>
        public async Task<bool> LoadFromFile(string fullpath)
        {
            bool valid = false;
            if (File.Exists(fullpath))
            {
                string license_string = await File.ReadAllTextAsync(fullpath);
                this.license_string = license_string;
                valid = true;
            }

            return valid;
        }

        public override string ToString()
        {
            return $"{applicationID} [{serial}]: HttpResult={lastHttpResult} | MessageID={lastHttpMessageID}";
        }
    }
}

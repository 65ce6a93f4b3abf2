/*
 * Keeps a library's password in two forms: the encrypted bytes stored in the table, and a plain
 * string converted on demand through CloudUtils. SetPlainPassword only marks the plain value as
 * pending. The next read of Password encrypts it, and assigning Password discards any plain or
 * pending value.
 */
namespace ValdaNex.Cache
{
    public class LibraryConcrete : Library
    {
        private string plainPassword;
        private bool plainPasswordSet;
        private byte[] password;

        public override string GetPlainPassword()
        {
            // Decrypts on first call and caches the result; with no stored bytes it returns an
            // empty string without caching anything.
            if (plainPassword == null)
            {
                if (password == null)
                    return "";

                plainPassword = CloudUtils.Decrypt(password);
            }

            return plainPassword;
        }

        public override void SetPlainPassword(string value)
        {
            plainPasswordSet = true;
            plainPassword = value;
        }

        public override byte[] Password
        {
            get
            {
                // Encryption is deferred to this read, so several SetPlainPassword calls lead to
                // one encryption; the plain string stays cached afterwards.
                if (plainPasswordSet)
                {
                    plainPasswordSet = false;
                    password = CloudUtils.Encrypt(plainPassword);
                }

                return password;
            }

            set
            {
                password = value;
                plainPassword = null;
                plainPasswordSet = false;
            }
        }

        public override ICloudLibEntryCache LibEntryCache { get; internal set; } = new CloudLibEntryCache();
    }
}

namespace LorreTro.WMI
{
    using System.Management;
    using System.Security;

    using LorreTro.Helpers;

    /// <summary>
    /// Holds username and password.
    /// </summary>
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
    public class WmiCredentials : System.IDisposable
    {
        /// <summary>
        /// Username passed to constructor.
        /// </summary>
        public readonly string Username;

        /// <summary>
        /// Secure password passed to constructor.
        /// </summary>
        public readonly SecureString Password;

        /// <summary>
        /// Initializes a new instance of <see cref="WmiCredentials"/> class.
        /// </summary>
        /// <param name="username">
        /// Username for impersonation.
        /// </param>
        /// <param name="password">
        /// Secure password for impersonation.
        /// </param>
        public WmiCredentials(string username, SecureString password)
        {
            // An empty or whitespace-only username is stored as null.
            this.Username = string.IsNullOrWhiteSpace(username)
                ? null
                : username;
            // The password is copied, so the caller keeps ownership of its own SecureString and
            // Dispose below releases only this copy. A null password stays null.
            this.Password = password?.Copy();
        }

        /// <summary>
        /// Initializes a new instance of <see cref="WmiCredentials"/> class.
        /// </summary>
        /// <param name="scope">
        /// Management scope with credetals.
        /// </param>
        public WmiCredentials(ManagementScope scope)
            : this(scope.Options.Username, Utils.GetNonPublicField<SecureString>("securePassword", scope.Options))
        {
         }

        /// <summary>
        /// Disposes <see cref="Password"/>.
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1063:ImplementIDisposableCorrectly")]
        public void Dispose()
        {
            // Only the password copy is disposed. Username and the Password reference remain, and
            // Password points to a disposed copy.
            this.Password?.Dispose();
        }

        /// <summary>
        /// Creates <seealso cref="Impersonator"/> instance which impersonates current object credentials.
        /// </summary>
        /// <param name="logonType">
        /// The logon type.
        /// </param>
        /// <returns>
        /// The impersonator instance.
        /// </returns>
        public Impersonator Impersonate(LogonHelper.LogonType logonType = LogonHelper.LogonType.NewCredentials)
        {
            // The username and password are passed as stored, so a null Username or Password is
            // passed on unchanged.
            return new Impersonator(this.Username, this.Password, logonType);
        }
    }
}

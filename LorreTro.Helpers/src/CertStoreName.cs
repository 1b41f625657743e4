namespace LorreTro.Helpers
{
    /// <summary>
    /// Member names follow the certificate store names.
    /// </summary>
    public enum CertStoreName
    {
        My, // Личное
        Root, // Доверенные корневые центры сертификации
        Trust, // Доверительные отношения в предприятии
        Ca, // Промежуточные центры сертификации
        Personal = My, // the display name of My (LorreTro.Virtualization's CertificateInfo); ToString may give either name
    }
}

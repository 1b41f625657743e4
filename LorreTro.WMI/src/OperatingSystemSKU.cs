namespace LorreTro.WMI
{
    /// <summary>
    /// Win32_OperatingSystem.OperatingSystemSKU (the PRODUCT_* values of GetProductInfo).
    /// </summary>
    public enum OperatingSystemSKU : uint
    {
        Undefined = 0,
        Ultimate = 1,
        HomeBasic = 2,
        HomePremium = 3,
        Enterprise = 4,
        HomeBasicN = 5,
        Business = 6,
        StandardServer = 7,
        DatacenterServer = 8,
        SmallBusinessServer = 9,
        EnterpriseServer = 10,
        Starter = 11,
        DatacenterServerCore = 12,
        StandardServerCore = 13,
        EnterpriseServerCore = 14,
        EnterpriseServerIA64 = 15,
        BusinessN = 16,
        WebServer = 17,
        ClusterServer = 18,
        HomeServer = 19,
        StorageExpressServer = 20,
        StorageStandardServer = 21,
        StorageWorkgroupServer = 22,
        StorageEnterpriseServer = 23,
        ServerForSmallBusiness = 24,
        SmallBusinessServerPremium = 25,
        WebServerCore = 29,
        DatacenterServerV = 37,
        StandardServerV = 36,
        EnterpriseServerV = 38,
        DatacenterServerCoreV = 39,
        StandardServerCoreV = 40,
        EnterpriseServerCoreV = 41,
        MicrosoftHyperVServer = 42,
        Professional = 48,
        ServerHyperCoreV = 64,
        DatacenterEvaluationServer = 80,
        StandardEvaluationServer = 79,
        DatacenterNanoServer = 143,
        StandardNanoServer = 144,
        DatacenterServerCoreSemiAnnual = 145,
        StandardServerCoreSemiAnnual = 146
    }
}

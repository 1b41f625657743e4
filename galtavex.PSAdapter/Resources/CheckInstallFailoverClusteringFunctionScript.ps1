# Defines CheckInstallFailoverClustering: installs the Failover Clustering feature, with its
# management tools, on a computer that does not have it yet.
function CheckInstallFailoverClustering
{
    param([string]$ComputerName)

    $feature = Get-WindowsFeature -Name Failover-Clustering -ComputerName $ComputerName
    if (-not $feature.Installed)
    {
        Write-Host "Installing Failover Clustering on $ComputerName ..."
        $result = Install-WindowsFeature -Name Failover-Clustering -IncludeManagementTools -ComputerName $ComputerName -ErrorAction Stop
        if (-not $result.Success)
        {
            throw "Failed to install Failover Clustering on $ComputerName."
        }
    }
}
# Defines AddHyperVReplicaBroker: adds the Hyper-V Replica Broker role to a cluster - a client
# access point (network name and static IP address), the broker resource in that role depending
# on the network name, then the role brought online.
function AddHyperVReplicaBroker
{
    param([string]$clusterName, [string]$brokerName, [string]$brokerIpAddress)

    $brokerResource = "Virtual Machine Replication Broker $brokerName"
    Add-ClusterServerRole -Cluster $clusterName -Name $brokerName -StaticAddress $brokerIpAddress -ErrorAction Stop | Out-Null
    Add-ClusterResource -Cluster $clusterName -Name $brokerResource -Type 'Virtual Machine Replication Broker' -Group $brokerName -ErrorAction Stop | Out-Null
    Add-ClusterResourceDependency -Cluster $clusterName -Resource $brokerResource -Provider $brokerName -ErrorAction Stop | Out-Null
    Start-ClusterGroup -Cluster $clusterName -Name $brokerName -ErrorAction Stop | Out-Null
}
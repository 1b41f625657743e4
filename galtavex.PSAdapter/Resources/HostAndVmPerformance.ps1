# HostAndVmPerformance: one sample of the load of the host and of each running virtual machine, in
# one hashtable. The host's figures are under keys starting with "Host": processor time and guest
# processor time (%), committed memory in use (%), disk bytes and network bytes per second. Every
# other key is the Id of a running virtual machine, whose value holds ProcessorLoad (%),
# MemoryUsage (MB), DiskRead and DiskWrite (bytes per second) and Net (bytes per second).
$samples = (Get-Counter -Counter '\Processor(_Total)\% Processor Time', '\Hyper-V Hypervisor Logical Processor(_Total)\% Guest Run Time', '\Memory\% Committed Bytes In Use', '\PhysicalDisk(_Total)\Disk Bytes/sec', '\Network Interface(*)\Bytes Total/sec', '\Hyper-V Virtual Storage Device(*)\Read Bytes/sec', '\Hyper-V Virtual Storage Device(*)\Write Bytes/sec', '\Hyper-V Virtual Network Adapter(*)\Bytes/sec').CounterSamples
$result = @{}
$result['HostCPU'] = [double]($samples | Where-Object { $_.Path -like '*\processor(_total)\% processor time' }).CookedValue
$result['HostCPUGuest'] = [double]($samples | Where-Object { $_.Path -like '*\% guest run time' }).CookedValue
$result['HostMemory'] = [double]($samples | Where-Object { $_.Path -like '*\memory\% committed bytes in use' }).CookedValue
$result['HostDisk'] = [double]($samples | Where-Object { $_.Path -like '*\physicaldisk(_total)\disk bytes/sec' }).CookedValue
$result['HostNet'] = [double]($samples | Where-Object { $_.Path -like '*\network interface(*)\bytes total/sec' } | Measure-Object -Property CookedValue -Sum).Sum
$vsms = Get-WmiObject -Namespace root\virtualization\v2 -Class Msvm_VirtualSystemManagementService
foreach ($vm in Get-WmiObject -Namespace root\virtualization\v2 -Class Msvm_ComputerSystem -Filter "Caption = 'Virtual Machine' AND EnabledState = 2")
{
    $name = $vm.ElementName
    $settings = $vm.GetRelated('Msvm_VirtualSystemSettingData') | Where-Object { $_.VirtualSystemType -eq 'Microsoft:Hyper-V:System:Realized' }
    $summary = $vsms.GetSummaryInformation(@($settings.__PATH), @(101, 103)).SummaryInformation[0]
    $result[$vm.Name] = [psobject]@{
        ProcessorLoad = [uint16]$summary.ProcessorLoad
        MemoryUsage = [uint64]$summary.MemoryUsage
        DiskRead = [double]($samples | Where-Object { $_.Path -like "*\hyper-v virtual storage device(*$name*)\read bytes/sec" } | Measure-Object -Property CookedValue -Sum).Sum
        DiskWrite = [double]($samples | Where-Object { $_.Path -like "*\hyper-v virtual storage device(*$name*)\write bytes/sec" } | Measure-Object -Property CookedValue -Sum).Sum
        Net = [double]($samples | Where-Object { $_.Path -like "*\hyper-v virtual network adapter($name*)\bytes/sec" } | Measure-Object -Property CookedValue -Sum).Sum
    }
}
$result
# The network connections of the management operating system: its virtual network adapters
# on the Hyper-V switches.
Get-VMNetworkAdapter -ManagementOS
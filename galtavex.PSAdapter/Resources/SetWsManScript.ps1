# Lets this computer reach $hostname over WinRM with explicit credentials: adds the host to the
# TrustedHosts list of the WinRM client, after the entries already there. $hostname is set
# before this script.
$trustedHosts = (Get-Item WSMan:\localhost\Client\TrustedHosts).Value
if (($trustedHosts -split ',') -notcontains $hostname)
{
    Set-Item WSMan:\localhost\Client\TrustedHosts -Value $hostname -Concatenate -Force
}
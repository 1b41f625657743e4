# Defines CheckImportModule: imports a module that is not loaded yet, and fails when the
# computer does not have it.
function CheckImportModule
{
    param([string]$ModuleName)

    if (-not (Get-Module -Name $ModuleName))
    {
        if (-not (Get-Module -ListAvailable -Name $ModuleName))
        {
            throw "The Windows PowerShell module '$ModuleName' is not installed on $env:COMPUTERNAME."
        }
        Import-Module $ModuleName
    }
}
# StartProcessAndWait: runs a program, waits for it to end and gives its exit code. The call at
# the end gets the parameters -FilePath and -ArgumentList appended.
function StartProcessAndWait
{
    param([string]$FilePath, [string]$ArgumentList)

    $process = Start-Process -FilePath $FilePath -ArgumentList $ArgumentList -Wait -PassThru
    $process.ExitCode
}
StartProcessAndWait
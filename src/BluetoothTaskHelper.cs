/*
 * Declares the callback type through which a scan reports its integer result code.
 */
using System.Runtime.Versioning;


namespace BluetoothDiag
{
    public delegate void TaskCompletedCallBack(int taskResult);
}

/*
 * Defines numeric codes for operations, events, parameter keys, errors and channels, and a login
 * record converted to and from a byte-keyed Hashtable.
 */
using System.Collections;

namespace ZalviLio
{
    public class MemberData
    {
        public string MemberID;
        public string MemberPW;

        public Hashtable GetHashtable()
        {
            Hashtable retValue = new Hashtable();

            retValue.Add((byte)1, MemberID);
            retValue.Add((byte)2, MemberPW);

            return retValue;
        }

        public void HashtableToVer(Hashtable hash)
        {
            // Keys must match those in GetHashtable; a missing key leaves the field null.
            MemberID = (string)hash[(byte)1];
            MemberPW = (string)hash[(byte)2];
        }
    }

    public enum ErrorCode
    {
        // 0: All OK
        Ok = 0,

        InvalidOperation = 1,

        InvalidParameter = 2,
    }

    public enum EventCode
    {
        LoginEvent = 5,
        WaitingList = 6
    }

    public enum OperationCode
    {
        LoginOperation = 5,
        EnterWaitingRoom = 6
    }

    public enum ParamKey
    {
        ReturnCode = 0,
        Params = 1,
        Message = 3
    }

    public enum Channel
    {
        MemberIO = 0,
        Waiting = 1,
        /// <summary>
        /// Max equals the count of channels above it and is not a channel itself.
        /// </summary>
        Max = 2
    }
}

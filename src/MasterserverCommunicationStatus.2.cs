/*
 * Master-server response codes: WAITING is -2 and OK is -1, and the error codes use 0 to 9, 10000
 * and 10001. Because OK is -1, a default value of 0 reads as ERROR_DB_CONNECT rather than OK.
 */
namespace TE
{
    public enum MasterserverCommunicationStatus
    {
        WAITING = -2,
        OK = -1,
        ERROR_DB_CONNECT = 0,
        ERROR_DB_SELECT_TABLE = 1,
        ERROR_DB_INVALID_IP = 2,
        ERROR_SERVER_LOGIN = 3,
        ERROR_SERVER_DEAD = 4,
        ERROR_SERVER_NAME_RESERVED = 5,
        ERROR_SERVER_IP_RESERVED = 6,
        ERROR_BANNED = 7,
        ERROR_ALREADY_JOINING = 8,
        INTERNALERROR_INVALIDRESPONSE = 10001,
        INTERNALERROR_MASTERSERVER_CONNECTIONERROR = 9,
        ERROR_UNKNOWN = 10000


    }
}

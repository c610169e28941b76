/*
 * Holds one account's number, ID, amount as a string, and whether it is the main account.
 */
using System;

namespace WelvoLia.PCPOS.MideFen.MessageEngine
{
    public class AccountAmount
    {
        public String AccountNumber;
        public String Amount;
        public Boolean IsMain;
        public long AccountID ;
    }
}

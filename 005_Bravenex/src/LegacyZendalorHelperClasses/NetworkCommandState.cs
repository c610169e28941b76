using System;
using System.Collections.Generic;
using System.Threading;

namespace Bravenex.LegacyZendalorHelperClasses
{
    internal partial class NetworkCommandState
    {
        /// <summary>
        /// متغیر ریست برای ادامه فرآیند در صورت تایید قرابت اتصال با قبل
        /// </summary>
        private AutoResetEvent resetEvent;

        /// <summary>
        /// بازگشت پاسخ در مورد موفقیت و عدم موفقیت فرآیند
        /// </summary>
        private CommandResult result;

        /// <summary>
        /// زمان شروع حالت انتظار
        /// </summary>
        private DateTime waitStartTime;

        /// <summary>
        /// تعیین حالت قرارگیری این سیستم در حالت انتظار یا حالت تایید دریافت
        /// </summary>
        private IdleStateTypes state;

        /// <summary>
        /// حاوی یک دیتای بایتی که به عنوان ورودی به کلاس صرفا در حالت انتظار وجود دارد
        /// </summary>
        private List<byte> receivedData;
        
        /// <summary>
        /// حاوی یک آبجکت در حالت انتظار است
        /// </summary>
        private object tag;

        internal NetworkCommandState()
        {
            this.SetReceivedData(new List<byte>());
            this.SetResetEvent(new AutoResetEvent(false));
            this.state = IdleStateTypes.Idle;
            this.SetResult(CommandResult.None);
        }

        internal IdleStateTypes GetState()
        {
            return this.state;
        }

        /// <summary>
        /// Only a real change into WaitAck restarts the wait clock and clears the result, event and
        /// buffer. Setting WaitAck again while already waiting keeps the old start time.
        /// </summary>
        internal void SetState(IdleStateTypes newState)
        {
            if (this.state != newState)
            {
                this.state = newState;
                if (this.state == IdleStateTypes.WaitAck)
                {
                    this.waitStartTime = DateTime.Now;
                    this.SetResult(CommandResult.None);
                    this.GetResetEvent().Reset();
                    this.GetReceivedData().Clear();
                }
            }
        }

        public void SetTag(object value)
        {
            this.tag = value;
        }

        /// <summary>
        /// These methods set the state directly, so the WaitAck reset above does not run, and only
        /// the buffer is cleared.
        /// </summary>
        internal void StartSendCommand()
        {
            this.state = IdleStateTypes.SendCommand;
            this.GetReceivedData().Clear();
        }

        internal void ResetToIdle()
        {
            this.state = IdleStateTypes.Idle;
            this.GetReceivedData().Clear();
        }

        internal bool IsReady()
        {
            return this.state == IdleStateTypes.SendCommand || 
                this.state == IdleStateTypes.Idle;
        }

        internal List<byte> GetReceivedData()
        {
            return this.receivedData;
        }

        internal void SetReceivedData(List<byte> value)
        {
            this.receivedData = value;
        }

        /// <summary>
        /// Returns 0 outside WaitAck, so a timeout check cannot fire while idle.
        /// </summary>
        internal int GetElapsedTime()
        {
            if (this.state == IdleStateTypes.WaitAck)
            {
                return (int)DateTime.Now.Subtract(this.waitStartTime).TotalSeconds;
            }
            return 0;
        }

        internal AutoResetEvent GetResetEvent()
        {
            return this.resetEvent;
        }

        internal void SetResetEvent(AutoResetEvent value)
        {
            this.resetEvent = value;
        }

        public CommandResult GetResult()
        {
            return this.result;
        }

        public void SetResult(CommandResult value)
        {
            this.result = value;
        }

        public object GetTag()
        {
            return this.tag;
        }
    }
}

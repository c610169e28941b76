/*
 * Declares the COM-visible callback interface for CardSwiped and PosResultReceived notifications,
 * each with a fixed dispatch ID and a PosResult.
 */
using System.Runtime.InteropServices;
using WelvoLia.PCPOS.MideFen.SSP1126.PcPos.Infrastructure;

namespace WelvoLia.PCPOS.MideFen.SSP1126.PcPos.BaseClasses
{
    [ComVisible(true)]
    [Guid("F7BC7746-5351-4476-839B-312F411A63FD")]
    public interface IPcPosFactoryEventBase
    {
        [DispId(1)]
        void CardSwiped(PosResult posResult);
        [DispId(2)]
        void PosResultReceived(PosResult posResult);
    }
}

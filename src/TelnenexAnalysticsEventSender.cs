
/*
 * Sends analytics reports through a lazily created singleton that derives from
 * SDKBridgeEventSenderBase. The two report methods pass their arguments straight to
 * CGIClient.Instance in the order received. The SendEvent override does nothing with the
 * SDKBridgeEvent it is given.
 */
using Telnenex.SailCraft.Bridge;
using Telnenex.SailCraft.Game.Common;
using Telnenex.SailCraft.AssetBundle;
using Telnenex.SailCraft.CGI;

public class TelnenexAnalysticsEventSender : SDKBridgeEventSenderBase
{
    private static TelnenexAnalysticsEventSender mInstance = null;

    public TelnenexAnalysticsEventSender()
        : base()
    {
    }

    public static TelnenexAnalysticsEventSender Instance
    {
        get
        {
            // The sender is created and initialised on first access, and every later access
            // returns that same object.
            if (mInstance == null)
            {
                mInstance = new TelnenexAnalysticsEventSender();
                mInstance.Init();
            }
            return mInstance;
        }
    }

    #region override
    public override string LogPrefix
    {
        get
        {
            return "TelnenexAnalystics";
        }
    }

    public override void Clear()
    {
        // Nothing special is required here
    }
    #endregion

    #region override
    public override void Init()
    {
        // Nothing special is required here
    }
    #endregion

    #region Post key events.
    public void SendTuitionStepReportEvent(int stepId)  
    {
        CGIClient.Instance.PostTuitionStepReport(stepId);
    }

    /// <summary>
    /// All four values reach PostCDNResourceDownloadReport unchanged, including the download time
    /// in milliseconds.
    /// </summary>
    public void SendCDNResourceDownloadReportEvent(string assetBundleName, long downloadCostTimeInMilliseconds, int assetBundleIndexInDownloadList, int downloadTimes)
    {
        CGIClient.Instance.PostCDNResourceDownloadReport(assetBundleName, downloadCostTimeInMilliseconds, assetBundleIndexInDownloadList, downloadTimes);
    }
    #endregion
    public override void SendEvent(SDKBridgeEvent submitEvent)
    {
    }
}

/*
 * Identifies an event storage: the log at 0x0000 and two statistic storages.
 */
namespace ComLib.EventStorage
{
    public enum EsId
    {
        EsLog = 0x0000,
        EsStatistic = 0x0001,
        EsStatisticExt = 0x0002,
    }
}

using UnityEngine;

public class MessageProfileMetricChanged : Message
{
    public string metricName;
    public float metricValue;
    public float metricLastValue;
    public float metricValueDifference;

    public MessageProfileMetricChanged(string metricName, float metricValue, float metricLastValue)
    {
        this.metricName = metricName;
        this.metricValue = metricValue;
        this.metricLastValue = metricLastValue;
        // Positive when the metric rose; a first write from 0 to 5 gives a difference of 5.
        this.metricValueDifference = this.metricValue - this.metricLastValue;
        // The message is sent from the constructor, so merely creating one broadcasts it.
        SendMessage();
    }

    /// <summary>
    /// Does this metric encompass the supplied value?
    /// Use this when looking for level (for example) changes.
    /// </summary>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool Encompasses(float value)
    {
        // True only when the value crossed the threshold upward in this change; going 4 to 5
        // encompasses 5, but 5 to 6 does not.
        return this.metricLastValue < value && this.metricValue >= value;
    }

    public static MessageProfileMetricChanged Send(string metricName, float metricValue, float metricLastValue)
    {
        return new MessageProfileMetricChanged(metricName, metricValue, metricLastValue);
    }
}

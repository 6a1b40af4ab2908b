namespace ApiModel
{
    public delegate void TimerCallback();
}

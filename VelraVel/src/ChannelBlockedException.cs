/*
 * Exception that carries the blocked Channel, with a fixed Russian message saying an administrator
 * blocked the channel.
 */
namespace VelraVel
{
    using ApiModel;
    using System;

    public class ChannelBlockedException :Exception
    {
        public Channel Channel { get; set; }

        public ChannelBlockedException(Channel ch) : base("Канал заблокирован администратором")
        {
            Channel = ch;
        }
    }
}

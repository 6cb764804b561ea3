/*
 * A plain message object that pairs a created request response with the id of its device.
 */
using CalviNor.ManageAPI;

namespace ElviNex.Controls.CreateRequest
{
    public class CloseCreateRequestEvent
    {
        public CreateRequestResponse CreatedRequest { get; set; }
        public int DeviceId { get; set; }
    }
}

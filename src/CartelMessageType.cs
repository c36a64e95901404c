/// <summary>The kinds of clan (cartel) feed message; the backend sends them as these numbers.</summary>
public enum CartelMessageType
{
    CartelMessageText = 0,
    CartelMessageJoinRequest = 1,
    CartelMessageCardRequest = 2,
    CartelMessageSharedReplay = 3,
    CartelMessageCreation = 4,
    CartelMessageJoined = 5,
    CartelMessageLeft = 6,
    CartelMessagePlayerKicked = 7,
    CartelMessageBanned = 8,
    CartelMessagePromotion = 9,
    CartelMessageDemotion = 10,
    CartelMessageDetailsChanged = 11,
    CartelMessageLevelUp = 12,
    CartelMessageDonationBoostActive = 13,
    CartelMessageDonationBoostInactive = 14,
    CartelMessageArenaReached = 15,
    CartelMessageCardFound = 16
}

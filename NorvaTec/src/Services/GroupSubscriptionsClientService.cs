using System;
using System.Collections.Generic;

namespace NorvaTec.Services;

/// <summary>
/// Mirrors the notification topics this device is subscribed to.
/// </summary>
public class GroupSubscriptionsClientService 
{
    public List<string> SubscribedGroupTags;
    private readonly NotificationsClientService notificationsService;
    
    public GroupSubscriptionsClientService(NotificationsClientService _notificationsClientService) 
    {
        this.SubscribedGroupTags = new List<string>();
        this.notificationsService = _notificationsClientService;
    }

    /// <summary>
    /// The list is cleared before the fetch, so it stays empty until the await completes.
    /// </summary>
    public async Task Reload()
    {
        this.SubscribedGroupTags.Clear();

        List<string>? subscribedTopics = await this.notificationsService.GetSubscribedTopics();

        if (subscribedTopics != null) 
        {
            foreach (string tag in subscribedTopics) 
            {
                 this.SubscribedGroupTags.Add(tag);
            }
        }
    }

    public bool IsSubscribed(string tag) 
    {
        return this.SubscribedGroupTags.Contains(tag);
    }


    /// <summary>
    /// The local list changes only after a non-null result, which is also what it returns;
    /// repeated calls can add duplicates.
    /// </summary>
    public async Task<bool> SubscribeTo(string tag)
    {
        var result = await this.notificationsService.SubscribeToTopic(tag);

        if (result != null) 
        {
            this.SubscribedGroupTags.Add(tag);
        }

        return result != null;
    }

    /// <summary>
    /// Remove drops only the first occurrence of the tag. Returns whether there was a result.
    /// </summary>
    public async Task<bool> UnsubscribeFrom(string tag)
    {
        var result = await this.notificationsService.UnsubscribeFromTopic(tag);

        if (result != null) 
        {
            this.SubscribedGroupTags.Remove(tag);
        }

        return result != null;
    }
}

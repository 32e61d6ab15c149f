namespace NorvaTec.Services;

/// <summary>
/// Shows a number over a page's toolbar item (the notifications bell).
/// </summary>
public interface IToolbarItemBadgeService
{
    void SetBadge(Page page, ToolbarItem item, string value, Color backgroundColor, Color textColor, bool filled = true, float fontSize = 11);
}

/*
 * Builds an expandable list of content links for one content type. The constructor wraps each
 * Content in a ContentExtended that carries layout hints, which depend on whether the item has a
 * subtitle and whether it is the last one. SwitchShowContents flips visibility and the arrow icon
 * together. It returns the signed height change the caller can use to resize the row. ParsedLink
 * picks the URL that opening a link should use.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Input;
using NorvaTec.Models;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;

namespace NorvaTec.ViewModels
{
    public class ContentExtended : Content
    {
        /// <summary>
        /// Copies only Title, Subtitle and Link, so every other Content member keeps its default
        /// value.
        /// </summary>
        public ContentExtended(Content content)
        {
            this.Title = content.Title;
            this.Subtitle = content.Subtitle;
            this.Link = content.Link;
        }

        public bool IsNotLast { get; set; }

        public int TitleHeight { get; set; }

        public int SubtitleHeight { get; set; }

        public int TitleMaxLines { get; set; }

        public string ParsedLink()
        {
            // On Android, PDF links open through an embedded online viewer, with the link passed
            // untrimmed and escaped as its url parameter. Other links are trimmed. Throws if Link
            // is null.
            if (Link.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase) && DeviceInfo.Platform == DevicePlatform.Android)
            {
                return $"https://drive.google.com/viewerng/viewer?embedded=true&url={Uri.EscapeDataString(Link)}";
            }

            return Link.Trim();
        }

        public bool HasSubtitle { get; set; }
    }

    public class ContentTypeListViewModel : BaseViewModel
    {
        private ContentTypeList contentTypeList;

        public string Name => contentTypeList?.ContentTypeText ?? string.Empty;

        public string ImageName => contentTypeList?.ContentTypeImage ?? string.Empty;

        public ICommand OpenLink { get; }

        private string _arrowImageName = "arrow_right_icon";
        public string ArrowImageName
        {
            get => _arrowImageName;
            set => SetProperty(ref _arrowImageName, value);
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                // The icon is set on every assignment, even an unchanged one, so it always matches
                // the flag, including the false assigned in the constructor.
                ArrowImageName = value ? "arrow_down_icon" : "arrow_right_icon";
                SetProperty(ref _isExpanded, value);
            }
        }

        private bool _showContents;

        public bool ShowContents
        {
            get => _showContents;
            set => SetProperty(ref _showContents, value);
        }

        private ObservableCollection<ContentExtended> _contents;

        public ObservableCollection<ContentExtended> Contents
        {
            get => _contents;
            set => SetProperty(ref _contents, value);
        }

        public ViewCell RowCell;

        public ContentTypeListViewModel(ContentTypeList contents)
        {
            this.IsExpanded = false;
            this.ShowContents = false;

            this.contentTypeList = contents;
            Contents = new ObservableCollection<ContentExtended>();
            // The index is needed to mark every item except the final one as IsNotLast. An empty
            // Items list leaves Contents empty.
            for (int i = 0; i < contents.Items.Count; i++)
            {
                Content content = contents.Items[i];
                // A null or empty subtitle gives the title 90 of height and 3 lines. Otherwise the
                // title gets 50 and 2 lines and the subtitle gets 40, so both layouts total 90.
                var hasSubtitle = content.Subtitle != null && content.Subtitle != "";
                ContentExtended contentExtended = new ContentExtended(content)
                {
                    IsNotLast = i < contents.Items.Count - 1,
                    HasSubtitle = hasSubtitle,
                    TitleHeight = hasSubtitle ? 50 : 90,
                    SubtitleHeight = hasSubtitle ? 40 : 0,
                    TitleMaxLines = hasSubtitle ? 2 : 3
                };
                Contents.Add(contentExtended);
            }
        }

        public float SwitchShowContents()
        {
            this.ShowContents = !ShowContents;
            IsExpanded = ShowContents;
            // Each item counts as 112, so with 3 items opening returns 336 and closing returns
            // -336.
            float contentsHeight = (float)Contents.Count * 112;
            if (!ShowContents)
            {
                return -contentsHeight;
            }
            else
            {
                return contentsHeight;
            }
        }
    }
}

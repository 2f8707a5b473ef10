/*
 * Asset holding one array of demo video clips per language, indexed by VideoList. OnValidate keeps
 * the language array one shorter than the LanguageName enum and each clip array as long as
 * VideoList, and GetVideoClip picks the slot for the localizer's current language.
 */
using System;
using UnityEngine;
using UnityEngine.Video;
using Object = System.Object;

[CreateAssetMenu(fileName = "StoreDemoVideoContainer", menuName = "Create StoreDemoVideoContainer", order = 1)]
public class StoreDemoVideoContainer : ScriptableObject
{
    [SerializeField] public VideoContainer[] videoTranslations = new VideoContainer[LANGUAGE_LIST_LENGTH];
    /// <summary>
    /// One fewer than the LanguageName members, because slots are shifted by one, so enum value 0
    /// has no slot.
    /// </summary>
    public static readonly int LANGUAGE_LIST_LENGTH = Enum.GetNames(typeof(GameManager.LanguageName)).Length - 1;
    public static readonly int VIDEO_LIST_LENGTH = Enum.GetNames(typeof(VideoList)).Length;

    public enum VideoList {
        IntroVideo,
        ScanWarthog,
        PlaceWarthog,
        PlayWarthogAfterShark,
        PlayShark,
        PlayCross,
        PlayElement,
        CollapseTower,
        PlayFireWindow,
        AppleTrailerShort,
        AppleTrailerLong
    };

    [Serializable]
    public struct VideoContainer {
        public string language;
        public VideoClip[] videoClips;
    }

    private void OnValidate() {
        if (videoTranslations.Length != LANGUAGE_LIST_LENGTH) {
            Array.Resize(ref videoTranslations, LANGUAGE_LIST_LENGTH);
        }

        for (int i = 0; i < LANGUAGE_LIST_LENGTH; i++) {
            // Slot i is labelled with the language whose enum value is i + 1.
            videoTranslations[i].language = ((GameManager.LanguageName)(i + 1)).ToString();
            // A clip array of the wrong length is resized, so clips already assigned there are kept.
            if (videoTranslations[i].videoClips == null || videoTranslations[i].videoClips.Length != VIDEO_LIST_LENGTH) {
                Array.Resize(ref videoTranslations[i].videoClips, VIDEO_LIST_LENGTH);
            }
        }
    }

    public VideoClip GetVideoClip(VideoList videoID) {
        // Parses the current language name back to the enum and subtracts 1; a language with value
        // 2 reads slot 1, then the clip at the VideoList index.
        var index = (int)Enum.Parse(typeof(GameManager.LanguageName), Localizer.instance.currentLanguage.languageName) - 1;
        return videoTranslations[index].videoClips[(int) videoID];
    }
}

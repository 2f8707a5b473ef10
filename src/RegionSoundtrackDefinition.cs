/*
 * Soundtrack asset, made from the editor Create menu, that ties a soundtrack to a region element,
 * a level and a cave mixer group.
 */
using UnityEngine;
using UnityEngine.Audio;

[CreateAssetMenu(fileName = "RegionSoundtrackDefinition", menuName = "Create RegionSoundtrackDefinition")]
public class RegionSoundtrackDefinition : GenericSoundtrackDefinition {
  public BeastModel.Element region;
  public Level level;
  public AudioMixerGroup caveMixerGroup;

  public enum Level {
    I, II, III, IV
  }
}

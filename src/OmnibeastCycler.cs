/*
 * Runs the omnibeast carousel. Cycle swaps the beast's displayed definition to a random one for
 * its region once per entry in _delays, thirteen times. Each swap plays a tick sound and waits
 * that entry's T-scaled delay, then the beast settles on its real definition. Callers drain Cycle
 * as a nested coroutine, and each cycler keeps its own last pick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class OmnibeastCycler
{
    private UIManager _uiManager;
    private SfxManager _sfxManager;
    private Beast _beast;
    private UIBeast _uiBeast;
    private BeastDefinition _previousRandomBeastDefinition;
    private List<BeastModel.Element> _regions;
    private List<float> _delays;

    public OmnibeastCycler(UIManager uiManager, SfxManager sfxManager, Beast beast, UIBeast uiBeast)
    {
        _uiManager = uiManager;
        _sfxManager = sfxManager;
        _beast = beast;
        _uiBeast = uiBeast;
 
        _regions = new List<BeastModel.Element>
        {
            beast.definition.element
        };
        
        // The delays shrink from 0.3 to 0.05, so the carousel speeds up. Their sum is 0.3 + 0.2 +
        // 0.15 + 0.4 + 0.3 = 1.35 before T scaling.
        _delays = new List<float>
        {
            0.3f,
            0.2f,
            0.15f,
            0.1f,
            0.1f,
            0.1f,
            0.1f,
            0.05f,
            0.05f,
            0.05f,
            0.05f,
            0.05f,
            0.05f,
        };
    }
    
    public IEnumerator Cycle()
    {
        foreach (float delay in _delays)
        {
            _uiBeast.SetDefinitionForOmnibeast(PickNextBeast());
            _sfxManager.PlayDefinitionWithName("OmnibeastCarousel");
            yield return new Delay(_uiManager.T(delay));
        }
        
        // Restoring the real definition after the loop makes the carousel always end on the
        // beast's own look.
        _uiBeast.SetDefinitionForOmnibeast(_beast.definition);
    }
    
    /// <summary>
    /// Retries the pick once when it equals the previous one; a second match is kept.
    /// </summary>
    private BeastDefinition PickNextBeast()
    {
        var nextBeast = GameManager.instance.omnibeastManager.PickDefinitionForRegions(_regions);
        if (nextBeast == _previousRandomBeastDefinition)
        {
            nextBeast = GameManager.instance.omnibeastManager.PickDefinitionForRegions(_regions);
        }

        _previousRandomBeastDefinition = nextBeast;
        return nextBeast;
    }
}

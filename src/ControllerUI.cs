/*
 * Connects the on-screen buttons to game commands while this component is enabled. Each create or
 * attack button publishes a PlayerComandEvent for one unit. The attack-all button publishes one
 * attack event per unit. The time-scale buttons set Time.timeScale directly. OnDisable removes
 * every script-added listener from these buttons, so re-enabling does not stack duplicate
 * handlers.
 */
using UnityEngine;
using UnityEngine.UI;

public class ControllerUI : MonoBehaviour
{
    [SerializeField] private Button _creat1;
    [SerializeField] private Button _creat2;
    [SerializeField] private Button _creat3;
    [SerializeField] private Button _creat4;
    [SerializeField] private Button _creat5;
    
    [SerializeField] private Button _attak1;
    [SerializeField] private Button _attak2;
    [SerializeField] private Button _attak3;
    [SerializeField] private Button _attak4;
    [SerializeField] private Button _attak5;
    [SerializeField] private Button _attakAll;
    
    [SerializeField] private Button _timeScale1;
    [SerializeField] private Button _timeScale3;
    [SerializeField] private Button _timeScale5;
    [SerializeField] private Button _timeScale7;
    [SerializeField] private Button _timeScale10;

    void OnEnable() {
        // Button N maps to unit N-1: _creat1 creates Unit0 and _creat5 creates Unit4. UnitId.none
        // is never sent from here.
        _creat1.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit0, UnitAction.Creat)); });
        _creat2.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit1, UnitAction.Creat)); });
        _creat3.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit2, UnitAction.Creat)); });
        _creat4.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit3, UnitAction.Creat)); });
        _creat5.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit4, UnitAction.Creat)); });
        _attak1.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit0, UnitAction.Attack)); });
        _attak2.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit1, UnitAction.Attack)); });
        _attak3.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit2, UnitAction.Attack)); });
        _attak4.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit3, UnitAction.Attack)); });
        _attak5.onClick.AddListener(() => { EventBus.Publish(new PlayerComandEvent(UnitId.Unit4, UnitAction.Attack)); });
        // Steps through the enum values from Unit0 to Unit4 inclusive and publishes five events in
        // that order. This relies on those five members staying consecutive in UnitId.
        _attakAll.onClick.AddListener(() => { for (UnitId id = UnitId.Unit0; id <= UnitId.Unit4; id++) EventBus.Publish(new PlayerComandEvent(id, UnitAction.Attack)); });

        // Time.timeScale scales Time.deltaTime and Invoke delays. At 3, a bullet with speed 10
        // covers 30 units per real second; at 5, a 5-second effect lifetime lasts about 1 real
        // second.
        _timeScale1.onClick.AddListener(() => { Time.timeScale = 1; });
        _timeScale3.onClick.AddListener(() => { Time.timeScale = 3; });
        _timeScale5.onClick.AddListener(() => { Time.timeScale = 5; });
        _timeScale7.onClick.AddListener(() => { Time.timeScale = 7; });
        _timeScale10.onClick.AddListener(() => { Time.timeScale = 10; });
    }

    private void OnDisable() {
        // RemoveAllListeners clears only listeners added from script, which matches what OnEnable
        // adds.
        _creat1.onClick.RemoveAllListeners();
        _creat2.onClick.RemoveAllListeners();
        _creat3.onClick.RemoveAllListeners();
        _creat4.onClick.RemoveAllListeners();
        _creat5.onClick.RemoveAllListeners();
        _attak1.onClick.RemoveAllListeners();
        _attak2.onClick.RemoveAllListeners();
        _attak3.onClick.RemoveAllListeners();
        _attak4.onClick.RemoveAllListeners();
        _attak5.onClick.RemoveAllListeners();
        _attakAll.onClick.RemoveAllListeners();
        _timeScale1.onClick.RemoveAllListeners();
        _timeScale3.onClick.RemoveAllListeners();
        _timeScale5.onClick.RemoveAllListeners();
        _timeScale7.onClick.RemoveAllListeners();
        _timeScale10.onClick.RemoveAllListeners();
    }
}

/*
 * Keeps an ordered list of serial controllers and logs each change to it. Controllers are created
 * and appended, inserted at a chosen position, or removed once an assertion confirms they are
 * present. GetControllers hands out a copy, so callers can iterate or edit their list without
 * altering the coordinator's own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace BotTangoSerial {
  public class SerialCoordinator {
    private readonly List<SerialController> _controllers =
      new List<SerialController>();

    public SerialController CreateController(Func<string> controllerName) {
      // The name delegate is invoked here only to build the log line, then passed on to the new
      // controller.
      Utils.Log("Creating Controller with name " + controllerName());
      var newController = new SerialController(controllerName);
      _controllers.Add(newController);
      return newController;
    }

    public void InsertController(int index, SerialController controller) {
      Utils.Log("Inserting Controller with name " + controller.Name);
      // List.Insert accepts indexes 0 to Count, so Count appends; anything else throws.
      _controllers.Insert(index, controller);
    }

    public void RemoveController(SerialController controller) {
      Utils.AssertThat(_controllers.Contains(controller), "Cannot remove non-present controller");
      Utils.Log("Removing Controller: " + controller.Name);
      _controllers.Remove(controller);
    }

    public List<SerialController> GetControllers() {
      var controllers = new List<SerialController>();
      controllers.AddRange(_controllers);
      return controllers;
    }
  }
}

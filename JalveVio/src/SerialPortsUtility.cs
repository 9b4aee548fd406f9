/*
 * Returns the full path of every /dev/ entry whose name starts with tty, as candidate serial
 * ports. Directory.GetFiles throws where /dev/ does not exist.
 */
using System.IO;
using System.Collections.Generic;
using UnityEngine;

public static class SerialPortsUtility
{
    public static List<string> GetAllPossiblePorts()
    {
        List<string> possiblePorts = new List<string>();
        foreach (string fileName in Directory.GetFiles("/dev/", "tty*"))
        {
            possiblePorts.Add(fileName);
        }
        return possiblePorts;
    }
}

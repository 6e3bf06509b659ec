/*
 * Lists car models by index, and each member's trailing comment gives its implicit number, from 0
 * up to 37 for GAUCHO. Because the numbers are implicit, inserting a member shifts every later
 * value and makes those comments wrong. New models therefore go at the end.
 */
using UnityEngine;

public enum MotorType
{
    MuscleCar,      //0
    SportsCar,      //1
    SedanCar,       //2
    PerformanceCar, //3
    SuperCar,       //4
    CRUISER,        //5 
    INFINITY,       //6
    BLISS,          //7
    FANCY_GREY,     //8
    SENNA,          //9
    CRIMSON_CHIEF,  //10
    DYNAMITE,       //11
    MADBOT,         //12
    HAZE,           //13
    GHOST,          //14
    ZEUS,           //15
    LEGEND,         //16
    MACCHINA,       //17
    ROYAL,          //18
    DUSTDRIVER,     //19
    TWILIGHT,       //20
    LOVERIDE,       //21
    FURY,           //22
    WESTBOUND,      //23
    MINI,           //24
    TRUENO,         //25
    ECLIPSE,        //26
    KOMBI,          //27
    ELITE275,       //28
    MGTC,           //29
    TESLA,          //30
    BATMOBILE,      //31
    BEETLE,         //32
    EXPLORER,       //33
    POLICE,         //34
    SPECIAL,        //35
    ROOKIE,         //36
    GAUCHO,         //37
}
